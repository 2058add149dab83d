namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Блокировка плана на время изменения: returned by CheckPlanOut and handed back to
    /// CheckPlanIn and to the plan updates made under it.
    /// </summary>
    public class Transaction
    {
    }
}
