using System;
using System.Reflection;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Internal
{
    public static class ReflectionUtilities
    {
        /// <summary>
        /// Interface methods have NewSlot, Virtual and Final all set, and the check requires all
        /// three flags.
        /// </summary>
        const Int32 InterfaceMarker = ((Int32)MethodAttributes.NewSlot | (Int32)MethodAttributes.Virtual | (Int32)MethodAttributes.Final); /* 0x160 */
        const Int32 GeneratedMarker = ((Int32)MethodAttributes.Private | InterfaceMarker); /* 0x161 */

        /// <summary>
        /// Determines if member is defined in an interface as ref opposed to implemented in a class
        /// according to MSDN definition: <see href="http://msdn.microsoft.com/en-us/library/system.reflection.methodbody.aspx"/>)
        /// </summary>
        /// <param name="member">Target member to be examined</param>
        public static bool IsMemberDefinedInInterface(MethodBase member)
        {
            return (InterfaceMarker == ((Int32)member.Attributes & InterfaceMarker));
        }

        /// <summary>
        /// Determines if member is an override for a virtual memeber implemented in another class
        /// </summary>
        /// <param name="member">Target member to be examined</param>
        public static bool IsMemberOverride(MethodBase member)
        {
            var attributes = (Int32)member.Attributes;
            // An override is virtual but reuses an existing vtable slot, which means NewSlot is
            // not set.
            return (attributes & (Int32)MethodAttributes.Virtual) == (Int32)MethodAttributes.Virtual && (attributes & (Int32)MethodAttributes.NewSlot) == 0;
        }

        /// <summary>
        /// Determines if member is generated
        /// According to http://www.netframeworkdev.com/net-framework-concepts/enum-values-and-il-method-attributes-9510.shtml
        /// </summary>
        /// <param name="member">Target member to be examined</param>
        public static bool IsMemberGenerated(MethodBase member)
        {
            // Besides the flag check, methods are also matched by their signature text, for WPF
            // component connection and for compiler-generated helper types.
            var memberName = member.ToString();

            return (GeneratedMarker == ((Int32)member.Attributes & GeneratedMarker) 
                        || memberName.Contains("Void System.Windows.Markup.IComponentConnector") 
                        || memberName.Contains("<PrivateImplementationDetails>"));
        }
    }
}
