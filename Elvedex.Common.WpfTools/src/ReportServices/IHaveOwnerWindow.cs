/*
 * Sets an owner from a native handle or a WPF window.
 */
using System;
using System.Windows;

namespace Elvedex.Common.WpfTools.ReportServices
{
    public interface IHaveOwnerWindow
    {
        void SetOwner(IntPtr handle);

        void SetOwner(Window ownerWindow);
    }
}
