using System;
using System.Drawing;

namespace norvivia
{
    /// <summary>
    /// Something the radar draws on each frame; i is the item's place in the radar's list.
    /// </summary>
    public interface IRadarItem : IComparable<IRadarItem>
    {
        void DrawItem(Radar radar, Graphics g, int i);
    }
}
