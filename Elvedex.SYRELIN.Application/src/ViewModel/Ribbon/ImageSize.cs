namespace Elvedex.SYRELIN.Application.ViewModel.Ribbon
{
    /// <summary>
    /// Size of a ribbon group's icon: the default one, or the large one a group of commands shows.
    /// </summary>
    public enum ImageSize
    {
        Default,
        Large
    }
}
