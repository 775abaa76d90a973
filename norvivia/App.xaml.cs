namespace norvivia
{
    public partial class App
    {
    }
}
