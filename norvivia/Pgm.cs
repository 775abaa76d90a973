/*
 * Declares an empty public class Pgm in the norvivia namespace.
 */
using System.Windows.Forms;

namespace norvivia
{
    public class Pgm
    {

    }
}
