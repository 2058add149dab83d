/*
 * Wraps an asynchronous function into an UndoRedoOperation whose action awaits it and passes any
 * exception to ErrorHandler.HandleError, so failures are reported instead of escaping the
 * operation.
 */
using System;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.UndoRedoManager;



namespace Elvedex.SYRELIN.Application.Helpers
{
    public static class UndoRedoHelper
    {
        public static UndoRedoOperation<T> GetRedoActionForAsync<T>(this Func<T, Task> funcAsync)
        {
            return new UndoRedoOperation<T>(async (item) =>
            {
                try
                {
                    await funcAsync(item);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleError(ex);
                }
            });
        }
    }
}
