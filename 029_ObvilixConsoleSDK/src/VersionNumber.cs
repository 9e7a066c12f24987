/*
 * Holds a five-part version of mutable ints: major, minor, hotfix, product code and build. Its
 * dotted string form has four fields, with minor and hotfix packed into the second as minor * 10 +
 * hotfix, and the string constructor unpacks them again. Equality and ordering compare the parts
 * field by field. The named methods can leave out the build, and the operators always include it.
 */
using System;
using System.Security.Permissions;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class VersionNumber
    {
        int m_major;
        int m_minor;
        int m_hotfix;
        int m_productCode;
        int m_build;

        public int Major { get { return m_major; } set { m_major = value; } }
        public int Minor { get { return m_minor; } set { m_minor = value; } }
        public int Hotfix { get { return m_hotfix; } set { m_hotfix = value; } }
        public int ProductCode { get { return m_productCode; } set { m_productCode = value; } }
        public int Build { get { return m_build; } set { m_build = value; } }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}",
                m_major,
                m_minor * 10 + m_hotfix,
                m_productCode,
                m_build);
        }

        public VersionNumber(
            int major,
            int minor,
            int hotfix,
            int productCode,
            int buildNumber)
        {
            m_major = major;
            m_minor = minor;
            m_hotfix = hotfix;
            m_productCode = productCode;
            m_build = buildNumber;
        }

        public VersionNumber(string versionString)
        {
            string[] parts = versionString.Split('.');
            if (!IsValidVersionNumber(parts))
            {
                m_major = m_minor = m_hotfix = m_productCode = m_build = -1;
                return;
            }

            int minorhotfix = int.Parse(parts[1]);
            m_major = int.Parse(parts[0]);
            m_minor = minorhotfix / 10;
            m_hotfix = minorhotfix % 10;
            m_productCode = int.Parse(parts[2]);
            m_build = int.Parse(parts[3]);
        }

        /// <summary>
        /// System.Version prints only the components it was built with, so a two- or three-part
        /// version yields fewer than four fields and all parts become -1.
        /// </summary>
        public VersionNumber(System.Version version)
            : this(version.ToString())
        {
        }

        public VersionNumber(VersionNumber src)
        {
            m_major = src.m_major;
            m_minor = src.m_minor;
            m_hotfix = src.m_hotfix;
            m_productCode = src.m_productCode;
            m_build = src.m_build;
        }

        public VersionNumber Clone()
        {
            return new VersionNumber(this);
        }

        /// <summary>
        /// Anything that is not a VersionNumber, including null, is unequal; the null test goes
        /// through operator ==.
        /// </summary>
        public override bool Equals(object other)
        {
            VersionNumber vn = other as VersionNumber;
            if (vn == (VersionNumber)null)
                return false;

            return Equals(vn);
        }

        public bool Equals(VersionNumber other)
        {
            return this.Equals(other, true);
        }

        /// <summary>
        /// other must not be null. With bIncludeBuildNumber false, versions that differ only in
        /// build are equal.
        /// </summary>
        public bool Equals(VersionNumber other, bool bIncludeBuildNumber)
        {
            bool isEqual = (Major == other.Major
               && Minor == other.Minor
               && Hotfix == other.Hotfix
               && ProductCode == other.ProductCode);

            if (isEqual) {
                if (bIncludeBuildNumber) {
                    isEqual = (Build == other.Build);
                }
            }

            return isEqual;
        }

        public static bool LessThan(
             VersionNumber left,
             VersionNumber right,
             bool includeBuildNumber)
        {

            bool bLess = false;

            int compareResult = 0;
            compareResult = left.Major.CompareTo(right.Major);
            if (compareResult < 0)
            {
                bLess = true;
            }
            else if (compareResult == 0)
            {
                compareResult = left.Minor.CompareTo(right.Minor);
                if (compareResult < 0)
                {
                    bLess = true;
                }
                else if (compareResult == 0)
                {
                    compareResult = left.Hotfix.CompareTo(right.Hotfix);
                    if (compareResult < 0)
                    {
                        bLess = true;
                    }
                    else if (compareResult == 0)
                    {
                        compareResult = left.ProductCode.CompareTo(right.ProductCode);
                        if (compareResult < 0)
                        {
                            bLess = true;
                        }
                        else if (compareResult == 0)
                        {
                            if (includeBuildNumber)
                            {
                                compareResult = left.Build.CompareTo(right.Build);
                                if (compareResult < 0)
                                {
                                    bLess = true;
                                }
                            }
                        }
                    }
                }
            }

            return bLess;
        }

        /// <summary>
        /// Swaps the arguments of LessThan, so equal versions give false here too.
        /// </summary>
        public static bool
            GreaterThan(VersionNumber left, VersionNumber right, bool includeBuildNumber)
        {
            return LessThan(right, left, includeBuildNumber);
        }

        public static bool operator <(
            VersionNumber left,
            VersionNumber right)
        {
            return LessThan(left, right, true);
        }

        public static bool operator >(
            VersionNumber left,
            VersionNumber right)
        {
            return right < left;
        }

        /// <summary>
        /// Handles null on either side before calling Equals, which includes the build.
        /// </summary>
        public static bool operator ==
            (VersionNumber a, VersionNumber b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=
            (VersionNumber a, VersionNumber b)
        {
            return !(a == b);
        }

        private VersionNumber()
        {
        }

        /// <summary>
        /// Empty fields, such as those in "1..2.3", fail int.Parse and make the string invalid, as
        /// do values outside the int range.
        /// </summary>
        private bool IsValidVersionNumber(string[] parts)
        {
            if ((parts == null) || (parts.Length < 4))
                return false;

            try
            {
                foreach (string part in parts)
                {
                    int.Parse(part);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
