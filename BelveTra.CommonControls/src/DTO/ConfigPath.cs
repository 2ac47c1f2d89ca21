/*
 * Describes one selectable configuration path, keyed by a Guid and typed Personal by default.
 */
using System;

namespace BelveTra.CommonControls.DTO
{
    public class ConfigPath
    {
        public Guid Uid { get; set; }

        public bool IsSelected { get; set; }

        public string PathText { get; set; }

        public PathType Type { get; set; } = PathType.Personal;
    }
}
