/*
 * Checks that the metrics, code-smell and duplication reports over the samples can be saved with
 * both the XML serializer and the data-contract serializer. It does so by searching the saved text
 * for names the samples must produce. It also checks the Halstead counts of one small method. A
 * report needs Setup assigned before FetchReport, which is why Saved assigns it first.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DependencyAnalysis.DataModel;
using DependencyAnalysis.Serialization;
using Xunit;

namespace DependencyAnalysis.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Fetches the report with both expando types and writes each as a user saves it.
        /// </summary>
        private static string[] Saved(IReport report)
        {
            report.Setup = Analysed.Samples;
            var xml = new StringWriter();
            new XmlSerializer(typeof(XmlSerializableExpandoObject)).Serialize(xml, report.FetchReport<XmlSerializableExpandoObject>());
            var contract = new MemoryStream();
            // The data-contract writer emits UTF-8 to a stream, so decoding the bytes as UTF-8
            // gives the text back.
            new DataContractSerializer(typeof(DataContractExpandoObject)).WriteObject(contract, report.FetchReport<DataContractExpandoObject>());
            return new[] { xml.ToString(), System.Text.Encoding.UTF8.GetString(contract.ToArray()) };
        }

        [Fact]
        public void MetricsReportHoldsModulesDownToMembers()
        {
            // The same checks run on the XML form and on the data-contract form.
            foreach (var xml in Saved(new MetricsReport()))
            {
                Assert.Contains("Metrics Summary", xml);
                Assert.Contains("Samples.Shapes", xml);
                Assert.Contains("Samples.Shapes.Circle", xml);
                // Members appear as well as namespaces and types, down to Classify.
                Assert.Contains("Classify", xml);
                Assert.Contains("SpecializationIndex", xml);
            }
        }

        [Fact]
        public void CodeSmellReportHoldsTheSamplesSmells()
        {
            foreach (var xml in Saved(new CodeSmellReport()))
            {
                Assert.Contains("Samples.Smells.Crowded", xml);
                // Circle: 2 overrides * depth 2 / 3 methods
                Assert.Contains("SpecializationIndex", xml);
                Assert.Contains("NumberOfFields", xml);
                Assert.Contains("NumberOfParameters", xml);
                Assert.Contains("Samples.Cycle.Front", xml);
                Assert.Contains("Samples.Stable", xml);
            }
        }

        [Fact]
        public void DuplicationReportHoldsTheDuplicateWithItsMembers()
        {
            foreach (var xml in Saved(new DuplicationReport()))
            {
                Assert.Contains("Code Duplication", xml);
                // Duplicated members are written with namespace, type and signature, so each copy
                // can be found by its text.
                Assert.Contains("Samples.Duplicates.Copies.Int32 Sum(Int32, Int32)", xml);
                Assert.Contains("Samples.Duplicates.Copies.Int32 Mix(Int32, Int32)", xml);
            }
            // The root object of a fetched report carries the type name Report.
            Assert.Equal("Report", new DuplicationReport { Setup = Analysed.Samples }.FetchReport<XmlSerializableExpandoObject>().TypeName);
        }

        [Fact]
        public void HalsteadCountsOfASmallMethod()
        {
            // ldarg.1 ldarg.2 add stloc.0 br.s ldloc.0 ret in a public method with one local
            var entry = new HalsteadCache().GetCacheEntry(Analysed.Member<Samples.Purity.Counter>("Add"), Analysed.Samples.Model);
            Assert.Equal(4, entry.TotalOperators);      // add, br.s, ret, public
            Assert.Equal(4, entry.DistinctOperators);
            Assert.Equal(2, entry.TotalOperands);       // stloc.0, ldloc.0
            Assert.Equal(3, entry.DistinctOperands);    // the local, Int32 as parameter and as result
            // A project over the Purity module counts operators across all its members, so its
            // total exceeds that of Add alone.
            var project = new ProjectDescriptor { Modules = new[] { Analysed.Submodule("Samples.Purity").Module } };
            Assert.True(new HalsteadCache().GetCacheEntry(project, Analysed.Samples.Model).TotalOperators > entry.TotalOperators);
        }
    }
}

