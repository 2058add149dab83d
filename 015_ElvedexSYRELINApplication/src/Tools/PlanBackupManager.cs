namespace Elvedex.SYRELIN.Application.Tools
{
    public class PlanBackupManager
    {
    }
}
