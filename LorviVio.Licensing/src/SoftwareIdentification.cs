/*
 * Holds one software identity, a Guid id, a short name and a namespace, in static fields, so every
 * instance and the static properties read and write the same shared values.
 */
using System;
using System.Runtime.InteropServices;

namespace LorviVio.Licensing
{
    [Guid("838875BB-373F-48ae-A24B-3AFC7318C282")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public sealed class SoftwareIdentification
    {
        /// <summary>
        /// Until something sets them, the id stays Guid.Empty and both names stay null.
        /// </summary>
        static Guid id = Guid.Empty;
        static string name = null,
            nameSpace = null;

        [ComVisible(false)]
        public static Guid Id
        {
            get
            { return id; }
            set
            { id = value; }
        }

        [ComVisible(false)]
        public static string NameSpace
        {
            get
            { return nameSpace; }
            set
            { nameSpace = value; }
        }

        [ComVisible(false)]
        public static string Name
        {
            get
            { return name; }
            set
            { name = value; }
        }

        public SoftwareIdentification()
        {
        }

        public void SetSoftwareProperties(string softwareId, string shortName)
        {
            // The Guid constructor throws on a malformed string before name is assigned, so a
            // failed call leaves both fields unchanged; the namespace is never touched here.
            id = new Guid(softwareId);
            name = shortName;
        }
    }
}
