using System;

namespace JaldeMex.SoftwareUpdate
{
    public class ProductDescription
    {
        //  This class is used to obtain installed product info
        public ProductDescription()
        {
        }

        public Guid Code { get; set; }

        /// <summary>
        /// Version 
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Product name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Custom property to verify if Software is not installed and version is not readable
        /// </summary>
        public bool VersionNotFoundInRegistry {
            get
            {
                // A null Version, or one starting with the marker string (case-insensitive),
                // counts as not found.
                return (Version == null || 
                        Version.StartsWith(StringTable.GetString86(), StringComparison.OrdinalIgnoreCase));
            }
        }
        public bool IsInvalid
        {
            get
            {
                // All three fields are required. Guid.Empty counts as a missing code.
                return Code == default(Guid) || string.IsNullOrEmpty(Version) || string.IsNullOrEmpty(DisplayName);
            }
        }
    }
}
