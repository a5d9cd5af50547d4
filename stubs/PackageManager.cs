// Stand-in for the OS package manager (Windows.Management.Deployment): answers from the list of
// installed packages that the host holds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        public static List<Package> Installed { get; } = new List<Package>();

        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            return Installed.Where(p => string.Equals(p.Id.FamilyName, packageFamilyName, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }

    public class Package
    {
        public Package(string familyName, Version version)
        {
            Id = new PackageId { FamilyName = familyName, Version = version };
        }

        public PackageId Id { get; }
        public PackageStatus Status { get; } = new PackageStatus();
    }

    public class PackageId
    {
        public string FamilyName { get; set; }
        public Version Version { get; set; }
    }

    public class PackageStatus
    {
        /// <summary>A package on the host's list is registered and intact.</summary>
        public bool VerifyIsOK() => true;
    }
}
