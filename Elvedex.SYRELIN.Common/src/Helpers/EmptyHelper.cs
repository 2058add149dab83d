/*
 * Shared do-nothing delegates set in the static constructor: an empty action, functions that
 * return true or false, and a task function that ignores its argument. The fields stay public and
 * writable.
 */
using System;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Common.Helpers
{
    public static class EmptyHelper
    {
        public static Func<object, Task> FuncTask;

        public static Action Action;

        public static Func<bool> TrueFunc;

        public static Func<bool> FalseFunc;
        static EmptyHelper()
        {
            Action = () => { };
            TrueFunc = () => true;
            FalseFunc = () => false;
            FuncTask = param => Task.FromResult(true);
        }
    }
}
