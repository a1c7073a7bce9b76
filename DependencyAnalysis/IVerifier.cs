using System;
using System.Collections.Generic;
using System.Reflection;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis
{
    /// <summary>
    /// The public verifier API, meant for unit testing.
    /// </summary>
    public interface IVerifier
    {
        /// <summary>
        /// Verify, whether the project in question uses foreign modules.
        /// </summary>
        /// <param name="allowedForeigners">Allowed foreign modules.</param>
        void VerifyForeignModules(IEnumerable<string> allowedForeigners);

        /// <summary>
        /// Verify, whether the project in question uses foreign modules.
        /// </summary>
        /// <param name="allowedForeigners">Allowed foreign modules.</param>
        void VerifyForeignModules(IEnumerable<Assembly> allowedForeigners);

        /// <summary>
        /// Verify, whether the project in questions uses framework assemblies.
        /// </summary>
        /// <param name="allowedFrameworkModules">Allowed framework assemblies.</param>
        void VerifyFrameworkModules(IEnumerable<Assembly> allowedFrameworkModules);

        /// <summary>
        /// Verify, whether the project in questions uses framework assemblies.
        /// </summary>
        /// <param name="allowedFrameworkModules">Allowed framework assemblies.</param>
        void VerifyFrameworkModules(IEnumerable<string> allowedFrameworkModules);

        /// <summary>
        /// Verify, whether the module holds no submodules but the allowed ones.
        /// </summary>
        void VerifySubmodulesInModule(ModuleDescriptor module, IEnumerable<SubmoduleDescriptor> allowedSubmodules);

        /// <summary>
        /// In comparison to <code>RefersTo</code>, this method asserts; additionally,
        /// that the referrer type is of the specified <see cref="AbstractionType"/>.
        /// </summary>
        /// <param name="referrer">The referrer.</param>
        /// <param name="target">The target.</param>
        /// <param name="abstractionType">The type of the referrers classification.</param>
        void VerifyAccessType<T>(IDescriptor referrer, T target, AbstractionType abstractionType) where T : class, IDescriptor;

        /// <summary>
        /// Checks, whether the referrer type uses the target type. This method is
        /// meant for testing purposes.
        /// 
        /// To test, whether a certain type <code>A</code> uses a type <code>B</code>,
        /// the following code template should be used:
        /// <code>verifier.RefersTo(typeof(A), typeof(B));</code>
        /// </summary>
        /// <param name="referrer">The referrer.</param>
        /// <param name="target">The target.</param>
        /// <returns><code>true</code> if referrer uses target (internally);
        /// <code>false</code> otherwise.</returns>
        bool RefersTo(Type referrer, Type target);

        /// <summary>
        /// Checks, whether the referrer assembly uses the target assembly.
        /// </summary>
        /// <param name="referrer">The referrer.</param>
        /// <param name="target">The target.</param>
        /// <returns><code>true</code> if referrer uses target (internally);
        /// <code>false</code> otherwise.</returns>
        bool RefersTo(Assembly referrer, Assembly target);

        /// <summary>
        /// Checks, whether the referrer descriptor uses the target descriptor. As a side
        /// effect, the descriptors referring target will be recorded, so as to allow for
        /// meaningful reporting and verification.
        /// </summary>
        /// <param name="referrer">The referrer.</param>
        /// <param name="target">The target.</param>
        /// <returns>True, iff the target is used by the referrer.</returns>
        bool RefersTo<T>(IDescriptor referrer, T target) where T : class, IDescriptor;

        /// <summary>
        /// Verify, whether the referrer descriptor does not use the target descriptor.
        /// </summary>
        void VerifyDoesNotReferTo<T>(IDescriptor referrer, T target) where T : class, IDescriptor;

        /// <summary>
        /// Verify that all the types in the project are versatile. The versatility
        /// index of a type is the average number of references from the layers, which
        /// lie the furthest from one another in the type's layer set.
        /// </summary>
        /// <param name="allowedExceptions">Classes, which are not considered for
        /// the sake of calculating the average.</param>
        void VerifyVersatilityForProject(IEnumerable<IDescriptor> allowedExceptions);

        /// <summary>
        /// Verify that a given type is versatile. The versatility
        /// index of a type is the average number of references from the layers, which
        /// lie the furthest from one another in the type's layer set.
        /// </summary>
        /// <param name="type">The type to be verified.</param>
        void VerifyVersatility(TypeDescriptor type);

        /// <summary>
        /// Verify that a given descriptor is versatile, not counting the allowed exceptions.
        /// </summary>
        void VerifyVersatility(IDescriptor toVerify, IList<IDescriptor> allowedExceptions);

        /// <summary>
        /// Verify that the target is not referred to by any descriptor but
        /// the ones specified in allowedReferrers.
        /// </summary>
        /// <param name="allowedReferrers">Allowed referrers of the type.</param>
        /// <param name="target">The target type.</param>
        void VerifyNoOtherReferrers<T>(IEnumerable<IDescriptor> allowedReferrers, T target) where T : class, IDescriptor;

        /// <summary>
        /// Verify that the members of the specified target with the given visibility are used.
        /// </summary>
        /// <param name="target">The descriptor whose members are verified.</param>
        /// <param name="visibility">The visibility of the members to be verified.</param>
        void VerifyMembersAreUsed(IDescriptor target, NodeVisibility visibility);

        /// <summary>
        /// Verify, whether a certain assumption about descriptors holds.
        /// </summary>
        void VerifyThat<T>(Func<T, State, bool> assumption)
            where T : IDescriptor;

        /// <summary>
        /// Generate a report on descriptors.
        /// </summary>
        IList<Tuple<T, State>> Report<T>(Func<T, State, bool> metric)
            where T : IDescriptor;

        /// <summary>
        /// Verify, whether a certain assumption about descriptors holds.
        /// </summary>
        void VerifyThat<T>(Func<T, State, bool> assumption, Predicate<T> whereClause)
            where T : IDescriptor;

        /// <summary>
        /// Generate a report on descriptors.
        /// </summary>
        IList<Tuple<T, State>> Report<T>(Func<T, State, bool> metric, Predicate<T> whereClause)
            where T : IDescriptor;
    }
}
