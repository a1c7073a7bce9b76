/*
 * Holds a fixed set of operation codes whose instructions push a value or an address onto the
 * evaluation stack without storing, branching or calling.
 */
using System.Collections.Generic;

/// <summary>
/// Only the static set below is declared, and it is built once when the type is first used.
/// </summary>
internal static class LoadingOpCodes
{
    /// <summary>
    /// Membership tests take constant time on average. The set covers argument loads and their
    /// address forms, the 32-bit integer constants including the short and minus-one encodings,
    /// 64-bit and floating constants, instance and static field values and addresses, function
    /// pointers from Ldftn, string literals, locals and their addresses, and null. Element,
    /// indirect, object, length and token loads such as Ldelem, Ldind, Ldobj, Ldlen and Ldtoken are
    /// not in it, and neither is Ldvirtftn.
    /// </summary>
    private static readonly HashSet<DependencyAnalysis.OperationCode> IgnoredOpCodes =
        new HashSet<DependencyAnalysis.OperationCode>
        {
            DependencyAnalysis.OperationCode.Ldarg,
            DependencyAnalysis.OperationCode.Ldarg_0,
            DependencyAnalysis.OperationCode.Ldarg_1,
            DependencyAnalysis.OperationCode.Ldarg_2,
            DependencyAnalysis.OperationCode.Ldarg_3,
            DependencyAnalysis.OperationCode.Ldarg_S,
            DependencyAnalysis.OperationCode.Ldarga,
            DependencyAnalysis.OperationCode.Ldarga_S,
            DependencyAnalysis.OperationCode.Ldc_I4,
            DependencyAnalysis.OperationCode.Ldc_I4_0,
            DependencyAnalysis.OperationCode.Ldc_I4_1,
            DependencyAnalysis.OperationCode.Ldc_I4_2,
            DependencyAnalysis.OperationCode.Ldc_I4_3,
            DependencyAnalysis.OperationCode.Ldc_I4_4,
            DependencyAnalysis.OperationCode.Ldc_I4_5,
            DependencyAnalysis.OperationCode.Ldc_I4_6,
            DependencyAnalysis.OperationCode.Ldc_I4_7,
            DependencyAnalysis.OperationCode.Ldc_I4_8,
            DependencyAnalysis.OperationCode.Ldc_I4_M1,
            DependencyAnalysis.OperationCode.Ldc_I4_S,
            DependencyAnalysis.OperationCode.Ldc_I8,
            DependencyAnalysis.OperationCode.Ldc_R4,
            DependencyAnalysis.OperationCode.Ldc_R8,
            DependencyAnalysis.OperationCode.Ldfld,
            DependencyAnalysis.OperationCode.Ldflda,
            DependencyAnalysis.OperationCode.Ldftn,
            DependencyAnalysis.OperationCode.Ldstr,
            DependencyAnalysis.OperationCode.Ldsfld,
            DependencyAnalysis.OperationCode.Ldsflda,
            DependencyAnalysis.OperationCode.Ldloc,
            DependencyAnalysis.OperationCode.Ldloc_0,
            DependencyAnalysis.OperationCode.Ldloc_1,
            DependencyAnalysis.OperationCode.Ldloc_2,
            DependencyAnalysis.OperationCode.Ldloc_3,
            DependencyAnalysis.OperationCode.Ldloc_S,
            DependencyAnalysis.OperationCode.Ldloca,
            DependencyAnalysis.OperationCode.Ldloca_S,
            DependencyAnalysis.OperationCode.Ldnull
        };
}
