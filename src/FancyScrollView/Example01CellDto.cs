namespace FancyScrollView
{
    /// <summary>
    /// Example 01 cell data
    /// </summary>
    public class Example01CellDto
    {
        public string Message;
    }
}
