/*
 * Holds the analyzed dependency model sent back over the pipe; it stays null when analysis fails.
 */
using DependencyAnalysis.DataModel;
using System.Runtime.Serialization;

namespace AnalysisHost
{
    /// <summary>
    /// The serializer needs this to handle a DependencyModel stored in the interface-typed field.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DependencyModel))]
    public class AnalysisResult
    {
        [DataMember(Order = 1)]
        public IDependencyModel DependencyModel;
    }
}
