/*
 * Describes an asset bundle by name, version and type, builds its relative load path from those
 * parts, and treats two bundles as equal when their names match, ignoring case.
 */
using Assets._CrimeStories._Scripts.Model;

namespace Assets._CrimeStories._Scripts.AssetBundles
{
    public struct BundleInfo
    {
        public BundleInfo(Bundle bundle, BundleType type)
        {
            this.Name = bundle.Name;
            this.Version = bundle.Version;
            this.Type = type;
            this.Crc = 0;
        }

        public string Name { get; set; }

        public string Version { get; set; }

        public BundleType Type { get; set; }

        public uint Crc { get; set; }

        /// <summary>
        /// Nests the lowercased name under Directory: a bundle named "Maps" at version "1.2" gives
        /// "&lt;type&gt;/1.2/maps".
        /// </summary>
        public string Path => $"{this.Directory}/{this.Name.ToLower()}";

        public string Directory => $"{this.Type}/{this.Version}";

        public override string ToString()
        {
            return $"{Type}/{Version}/{Name}";
        }

        public override bool Equals(object obj)
        {
            if (obj is BundleInfo)
            {
                // Version, Type and Crc are ignored, so two versions of the same bundle compare
                // equal; GetHashCode hashes the same lowercased name to stay consistent.
                return this.Name.ToLower() == ((BundleInfo)obj).Name.ToLower();
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.Name.ToLower().GetHashCode();
        }
    }
}
