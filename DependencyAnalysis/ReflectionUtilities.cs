/*
 * Classifies reflected methods by testing bits of their attribute flags, plus one text match on
 * the method's signature.
 */
using System.Reflection;

namespace DependencyAnalysis
{
    public static class ReflectionUtilities
    {
        private const int InterfaceMarker = 0x160;
        private const int GeneratedMarker = 0x161;

        public static bool IsMemberDefinedInInterface(MethodBase member)
        {
            // True only when every bit of the mask is set, not just some of them.
            return InterfaceMarker == ((int)member.Attributes & InterfaceMarker);
        }

        public static bool IsMemberOverride(MethodBase member)
        {
            int attributes = (int)member.Attributes;
            // Requires bit 0x40 set and bit 0x100 clear.
            return (attributes & 0x40) == 0x40 && (attributes & 0x100) == 0;
        }

        public static bool IsMemberGenerated(MethodBase member)
        {
            // Generated means either all marker bits are set or the signature text names the
            // markup connector interface.
            return GeneratedMarker == ((int)member.Attributes & GeneratedMarker)
                || member.ToString().Contains("Void System.Windows.Markup.IComponentConnector"); // InitializeComponent method with its do-nothing methods
        }
    }
}
