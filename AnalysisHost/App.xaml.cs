namespace AnalysisHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using DependencyAnalysis;
    using System.Threading;
    using System.Diagnostics;
    using System.Runtime.Serialization;



    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public const string Synchronization = ",*SYNCHRONIZATION*,";
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                if (e.Args.Length > 0)
                {
                    ProcessPipeClient(e.Args[0]);
                }
            }
            finally
            {
                // Shuts down whether or not a pipe name was given or processing threw.
                Application.Current.Shutdown();
            }
        }

        public void ProcessPipeClient(string pipeName)
        {
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                pipeClient.Connect();
                AnalysisResult result = new AnalysisResult();
                try
                {
                    List<string> arguments = new List<string>();
                    StreamReader input = new StreamReader(pipeClient);
                    // Input is a marker line, then one module per line, then a closing marker; a
                    // null read from a closed pipe also ends the list, and the wait for the marker.
                    WaitForSynchronization(input, () => !pipeClient.IsConnected);
                    string module;
                    while ((module = input.ReadLine()) != null && module != Synchronization)
                    {
                        arguments.Add(module);
                    }

                    Setup setup = StartAnalysis(arguments);
                    setup.Model.InstructionCache.Serialize();

                    result = new AnalysisResult { DependencyModel = setup.Model };
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Something terrible happened");
                    Debug.WriteLine(ex.ToString());
                }
                finally
                {
                    // The marker line lets the reader skip any text before the serialized payload;
                    // it is sent even after a failure, with an empty result.
                    StreamWriter output = new StreamWriter(pipeClient);
                    output.WriteLine(Synchronization);
                    output.Flush();
                    // The serializer writes straight to the pipe after the flushed marker, so the
                    // StreamWriter must be flushed first or the text would follow the XML.
                    SerializeToStream(result, pipeClient);
                    // Blocks until the other end has read everything, so disposing the pipe does
                    // not cut off the result.
                    pipeClient.WaitForPipeDrain();
                }
            }
        }

        Setup StartAnalysis(IEnumerable<string> modules)
        {
            Setup setup = Setup.BuildStandardSetup();
            setup.StartAnalysis(modules);
            return setup;
        }

        public static void SerializeToStream(object obj, Stream stream)
        {
            // Object references are preserved, so shared nodes in the model graph are written once
            // and cycles do not recurse.
            DataContractSerializer serializer = new DataContractSerializer(typeof(AnalysisResult), null, int.MaxValue, true, true, null);
            serializer.WriteObject(stream, obj);
        }

        public static object DeserializeFromStream(Stream stream)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(AnalysisResult));
            return serializer.ReadObject(stream);
        }

        /// <summary>
        /// Waits until a line starting with <see cref="Synchronization"/> is read from <paramref name="reader"/> <para />
        /// or until the reader ends or <paramref name="breakingCondition"/> returns true.
        /// </summary>
        public static void WaitForSynchronization(StreamReader reader, Func<bool> breakingCondition)
        {
            string line;
            do
            {
                line = reader.ReadLine();
                // A null line means the pipe closed, which ends the wait.
                Thread.Sleep(50); // 20 energy savings per second!
                if (line == null || breakingCondition())
                {
                    break;
                }
            } while (line == null || !line.StartsWith(Synchronization));
        }
    }
}
