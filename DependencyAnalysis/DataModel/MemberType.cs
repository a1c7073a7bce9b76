/*
 * Lists the kinds of member a dependency analysis distinguishes.
 */
namespace DependencyAnalysis.DataModel
{
     public enum MemberType
     {
         Field,
         Method,
         TypeReference,
         Property
     }
}
