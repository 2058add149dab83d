using System;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
    /// <summary>
    /// Classifies types only by a case-sensitive name prefix ("task_", "workflow_", "stage_"), so a
    /// renamed type leaves its category.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Проверяет что тип задачи
        /// </summary>
        public static bool IsTaskType(this IType type) => type.Name.StartsWith("task_");

        /// <summary>
        /// Проверяет что тип процесса
        /// </summary>
        /// <param name="type">Проверяемый тип</param>
        /// <returns>true - если тип процесса, false - в противном случае</returns>
        public static bool IsWorkflowType(this IType type) => type.Name.StartsWith("workflow_");

        /// <summary>
        /// Проверяет что тип стадии процесса
        /// </summary>
        /// <param name="type">Проверяемый тип</param>
        /// <returns>true - если тип стадии процесса, false - в противном случае</returns>
        public static bool IsWorkflowStageType(this IType type) => type.Name.StartsWith("stage_");
    }
}
