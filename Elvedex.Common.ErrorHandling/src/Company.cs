namespace Elvedex.Common.ErrorHandling
{
    /// <summary>
    ///     Компания RennoRia или Elvedex
    /// </summary>
    public enum Company
    {
        /// <summary>
        ///     RennoRia
        /// </summary>
        RennoRia,
        /// <summary>
        ///     Elvedex
        /// </summary>
        Elvedex
    }
}
