namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Класс, хранящий информацию по прикрепленному файлу
    /// </summary>
    public class PilotFile : IFile
    {
        /// <summary>
        /// Takes a snapshot of the file's metadata and signatures. A null file, or a null
        /// Signatures collection, throws here.
        /// </summary>
        public PilotFile(IFile file)
        {
            this.Id = file.Id;
            this.Size = file.Size;
            this.Md5 = file.Md5;
            this.Name = file.Name;
            this.Modified = file.Modified;
            this.Created = file.Created;
            this.Accessed = file.Accessed;
            // Signatures are materialised with ToList so that the snapshot holds its own
            // PilotSignature copies and no live view of the source list.
            this.Signatures = new ReadOnlyCollection<ISignature>(
                file.Signatures.Select(s => (ISignature)new PilotSignature(s)).ToList());
        }

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Размер файла в байтах.
        /// </summary>
        public long Size { get; }

        /// <summary>
        /// Хеш-код в формате MD5.
        /// </summary>
        public string Md5 { get; }

        /// <summary>
        /// Имя файла.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Дата и время модификации файла на диске.
        /// </summary>
        public DateTime Modified { get; }

        /// <summary>
        /// Дата и время создания файла на диске.
        /// </summary>
        public DateTime Created { get; }

        /// <summary>
        /// Дата и время последнего доступа к файлу на диске.
        /// </summary>
        public DateTime Accessed { get; }

        /// <summary>
        /// Подписи к файлу.
        /// </summary>
        public ReadOnlyCollection<ISignature> Signatures { get; }
    }
}
