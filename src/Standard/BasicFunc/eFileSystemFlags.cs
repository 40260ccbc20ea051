/*
 * Bit flags for file system features, using the values of the Windows volume information flags; a
 * volume's features combine with |.
 */
using System;

namespace CALROREX
{
    namespace Standard
    {
        namespace BasicFunc
        {
            [Flags]
            public enum eFileSystemFlags : uint
            {
                /// <summary>
                /// For example 0x00000003 means case-sensitive search plus preserved name case.
                /// </summary>
                FILE_CASE_SENSITIVE_SEARCH      = 0x00000001,
                FILE_CASE_PRESERVED_NAMES       = 0x00000002,
                FILE_UNICODE_ON_DISK            = 0x00000004,
                FILE_PERSISTENT_ACLS            = 0x00000008,
                FILE_FILE_COMPRESSION           = 0x00000010,
                FILE_VOLUME_QUOTAS              = 0x00000020,
                FILE_SUPPORTS_SPARSE_FILES      = 0x00000040,
                FILE_SUPPORTS_REPARSE_POINTS    = 0x00000080,
                /// <summary>
                /// Bits 0x100 to 0x4000 have no name here, so the values jump from 0x80 to 0x8000.
                /// </summary>
                FILE_VOLUME_IS_COMPRESSED       = 0x00008000,
                FILE_SUPPORTS_OBJECT_IDS        = 0x00010000,
                FILE_SUPPORTS_ENCRYPTION        = 0x00020000,
                FILE_NAMED_STREAMS              = 0x00040000,
                FILE_READ_ONLY_VOLUME           = 0x00080000
            }
        }
    }
}
