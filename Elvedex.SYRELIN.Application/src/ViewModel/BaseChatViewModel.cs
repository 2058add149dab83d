/*
 * Abstract base for chat view models; subclasses initialize from a plan id and work Guid, or from
 * a task id, and reset.
 */
using System;
using System.Runtime.CompilerServices;

namespace Elvedex.SYRELIN.Application.ViewModel
{
  public abstract class BaseChatViewModel : BaseViewModel
  {
    public abstract void Init(string planId, Guid workId);
    public abstract void Init(int taskId);
    public abstract void Reset();
  }
}
