namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    /// <summary>
    /// Состояние загрузки ресурса.
    /// </summary>
    public enum ResourceLoadingState
    {
        /// <summary>
        /// Все. 
        /// </summary>
        All = 0,
        /// <summary>
        /// Полная нагрузка.
        /// </summary>
        FullLoaded = 1,
        /// <summary>
        /// Перегрузка.
        /// </summary>
        Overloaded = 2,
        /// <summary>
        /// Недогрузка.
        /// </summary>
        Underused = 3,
        /// <summary>
        /// Свободен.
        /// </summary>
        Free = 4
    }
}
