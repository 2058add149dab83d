/*
 * Tree node contract with an optional Id and a settable name and code.
 */
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Data.Interfaces
{
    public interface ITreeItem
    {
        Id? Id { get; set; }
        string Name { get; set; }
        string Code { get; set; }
    }
}
