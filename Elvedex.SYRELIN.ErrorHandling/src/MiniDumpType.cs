/*
 * Combinable bit flags held in a uint: every member between Normal and ValidTypeFlags is one
 * distinct bit, e.g. WithDataSegs | WithHandleData is 0x5, and Normal is zero so it adds nothing.
 */
using System;

namespace Elvedex.SYRELIN.ErrorHandling
{
    [Flags]
    public enum MiniDumpType: uint
    {
        Normal = 0x00000000,
        WithDataSegs = 0x00000001,
        WithFullMemory = 0x00000002,
        WithHandleData = 0x00000004,
        FilterMemory = 0x00000008,
        ScanMemory = 0x00000010,
        WithUnloadedModules = 0x00000020,
        WithIndirectlyReferencedMemory = 0x00000040,
        FilterModulePaths = 0x00000080,
        WithProcessThreadData = 0x00000100,
        WithPrivateReadWriteMemory = 0x00000200,
        WithoutOptionalData = 0x00000400,
        WithFullMemoryInfo = 0x00000800,
        WithThreadInfo = 0x00001000,
        WithCodeSegs = 0x00002000,
        WithoutAuxiliaryState = 0x00004000,
        WithFullAuxiliaryState = 0x00008000,
        WithPrivateWriteCopyMemory = 0x00010000,
        IgnoreInaccessibleMemory = 0x00020000,
        /// <summary>
        /// Union of all eighteen single-bit flags, bits 0 through 17, so masking with it keeps only
        /// defined bits.
        /// </summary>
        ValidTypeFlags = 0x0003ffff,
    };
}
