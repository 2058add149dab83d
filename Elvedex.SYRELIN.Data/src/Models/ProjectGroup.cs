/*
 * Tree item for a project group holding a nullable Id, a name and an optional code; the
 * two-argument constructor leaves Code null.
 */
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Data.Models
{
    public class ProjectGroup : ITreeItem
    {
        public ProjectGroup(Id? id, string name)
        {
            Id = id;
            Name = name;
        }

        public ProjectGroup(Id? id, string name, string code)
            : this(id, name)
        {
            Code = code;
        }

        public Id? Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }

    }
}
