using System;

namespace Elvedex.Common.ErrorHandling
{
    /// <summary> 
    /// Тип дампа 
    /// </summary> 
    [Flags]
    public enum MiniDumpType : uint
    {
        /// <summary> 
        /// Минимальное количество информации 
        /// в минидампе 
        /// </summary> 
        Normal = 0x00000000,
        /// <summary> 
        /// Включить потоки  
        /// </summary> 
        WithDataSegs = 0x00000001,
        /// <summary> 
        /// Полный минидамп  
        /// </summary> 
        WithFullMemory = 0x00000002,
        /// <summary> 
        /// Минидамп информация о дескрипторах  
        /// </summary> 
        WithHandleData = 0x00000004,
        /// <summary> 
        /// Отфильтровать информацию о памяти  
        /// </summary> 
        FilterMemory = 0x00000008,
        /// <summary> 
        /// Сканирование памяти  
        /// </summary> 
        ScanMemory = 0x00000010,
        /// <summary> 
        /// Включить выгруженные модули  
        /// </summary> 
        WithUnloadedModules = 0x00000020,
        /// <summary> 
        /// Опосредованно ссылающаяся информация о памяти  
        /// </summary> 
        WithIndirectlyReferencedMemory = 0x00000040,
        /// <summary> 
        /// Фильтрация путей  
        /// </summary> 
        FilterModulePaths = 0x00000080,
        /// <summary> 
        /// Информация о потоках и процессах  
        /// </summary> 
        WithProcessThreadData = 0x00000100,
        /// <summary> 
        /// Включить информацию о памяти  
        /// </summary> 
        WithPrivateReadWriteMemory = 0x00000200,
        /// <summary> 
        /// Удалить опциональную информацию  
        /// </summary> 
        WithoutOptionalData = 0x00000400,
        /// <summary> 
        /// Включить всю информацию о памяти  
        /// </summary> 
        WithFullMemoryInfo = 0x00000800,
        WithThreadInfo = 0x00001000,
        WithCodeSegs = 0x00002000,
        WithoutAuxiliaryState = 0x00004000,
        WithFullAuxiliaryState = 0x00008000,
        WithPrivateWriteCopyMemory = 0x00010000,
        IgnoreInaccessibleMemory = 0x00020000,
        /// <summary>
        /// Mask of all the bits above, 0 through 17, OR'd together. Flags combine with |. Normal is
        /// 0 and therefore sets no bit.
        /// </summary>
        ValidTypeFlags = 0x0003ffff,
    }
}
