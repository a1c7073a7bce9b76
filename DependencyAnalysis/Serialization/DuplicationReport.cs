/*
 * Builds a code duplication report from the model in Setup, turning each duplicate found and each
 * of its members into new T objects, nested as Report, Duplicate and Member. FetchReport throws
 * InvalidOperationException when Setup is null.
 */
using System.Collections.Generic;
using DependencyAnalysis.DataModel;

namespace DependencyAnalysis.Serialization
{
    public class DuplicationReport : IReport
    {
        public Setup Setup { get; set; }

        public IReportObject FetchReport<T>() where T : IReportObject, new()
        {
            if (Setup == null)
            {
                throw new System.InvalidOperationException();
            }

            // Through dynamic, the code can set members that T need not declare, such as
            // Duplicates; on DataContractExpandoObject these go to its Properties dictionary.
            dynamic reportObj = new T();
            reportObj.Name = "Code Duplication";
            reportObj.TypeName = "Report";

            IEnumerable<CodeDuplicate> duplicates = Principles.DontRepeatYourself(this.Setup.Model, 40);
            IList<T> duplicateObjects = ConvertToExpandoObjects<T>(duplicates);
            reportObj.Duplicates = duplicateObjects;

            return reportObj;
        }

        private IList<T> ConvertToExpandoObjects<T>(IEnumerable<CodeDuplicate> duplicates)
            where T : IReportObject, new()
        {
        	var result = new List<T> ();
			foreach (var duplicate in duplicates)
			{
                dynamic dupObj = new T();
                dupObj.TypeName = "Duplicate";
                dupObj.Length = duplicate.NumberOfInstructions;

                var list = new List<T>();
			    for (int i = 0; i < duplicate.Members.Length; i++)
			    {
                    var member = duplicate.Members[i];

                    dynamic memberObj = new T();
                    memberObj.TypeName = "Member";
                    memberObj.Name = member.FullName;
                    // StartIndices is read at the same index as Members, so it must have at least
                    // as many entries.
                    memberObj.StartIndex = duplicate.StartIndices[i];
                    memberObj.NumberOfInstructions = Setup.Metrics.NumberOfInstructions(member);

			        list.Add(memberObj);
			    }

                dupObj.Members = list;
			    result.Add(dupObj);
			}

		    return result;
        }
    }
}
