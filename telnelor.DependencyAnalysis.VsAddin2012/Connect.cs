using System.Collections.Generic;
using System.Runtime.InteropServices;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System;
using EnvDTE;
using telnelor.DependencyAnalysis.CommonAddin;
using telnelor.DependencyAnalysis.CommonAddin.Models;

namespace telnelor.DependencyAnalysis.VsAddin2012
{
    using Extensibility;
    using EnvDTE;
    using System.Reflection;
    using System.Windows.Controls;
    using stdole;
    using System.Linq;

    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public partial class Connect : IDTExtensibility2, IDTCommandTarget
    {
        private AddinModel _addinModel;
        private DTE2 _applicationObject;
        private AddIn _addInInstance;

        /// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
        public Connect()
        {
            // Handler to dynamically load addin references
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }

        /// <summary>
        /// Registered in the constructor so it is in place before later members need types from the
        /// add-in's references. It only hands back an assembly already loaded into this domain
        /// whose full name matches exactly; otherwise it returns null and normal resolution failure
        /// follows.
        /// </summary>
        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var domain = (AppDomain)sender;
            return domain.GetAssemblies()
                            .FirstOrDefault(assembly => assembly.FullName == args.Name);
        }


        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            this._applicationObject = (DTE2)application;
            this._addInInstance = (AddIn)addInInst;

            // The model is created before the tool window opens because the window binds to it as
            // soon as it is shown.
            this._addinModel = new AddinModel(new VsSolution(this._applicationObject.Solution));
            this.AddMenuItem(connectMode);
            OpenToolWindow();
        }

        private void OpenToolWindow()
        {
            AddIn addIn = this._addInInstance;
            Windows2 windows2 = (Windows2)this._applicationObject.Windows;
            string ctrlAssemblyLocation = typeof(ToolWindow).Assembly.Location;
            const string guidPersistenceSlot = "{A100728B-53D1-4142-9D9A-759E816015DB}";
            
            const string windowTitle = "Egg and Gherkin (DependencyAnalysis)";

            string toolWindowControlName = typeof(ToolWindow).FullName;

            object controlObject = null;
            // The host builds the control itself from the assembly path and type name, so
            // ToolWindow needs a parameterless constructor and gets its model through DataContext
            // afterwards. The persistence slot GUID identifies this window to the host across
            // loads and should stay the same.
            Window window = windows2.CreateToolWindow2(
                addIn,
                ctrlAssemblyLocation,
                toolWindowControlName,
                windowTitle,
                guidPersistenceSlot,
                ref controlObject);
            window.Visible = true;
            
            var toolWindow = (ToolWindow)window.Object;
            toolWindow.DataContext = this._addinModel;
        }
        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
        }
        
        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
        /// <param term='commandName'>The name of the command to determine state for.</param>
        /// <param term='neededText'>Text that is needed for the command.</param>
        /// <param term='status'>The state of the command in the user interface.</param>
        /// <param term='commandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='Exec' />
        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            // Status is set only when no text is requested and only for this add-in's full command
            // name; any other command leaves status untouched.
            if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                if (commandName == FullCommandName)
                {
                    status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                }
            }
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='commandName'>The name of the command to execute.</param>
        /// <param term='executeOption'>Describes how the command should be run.</param>
        /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            // Defaults to not handled so commands other than this one pass through to the host.
            handled = false;
            if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                if(commandName == FullCommandName)
                {
                    OpenToolWindow();
                    handled = true;
                }
            }
        }

        /// <summary>
        /// Builds its own model, separate from the one the add-in binds in OpenToolWindow.
        /// </summary>
        public static ToolWindow CreateToolWindow(DTE2 applicationDte)
        {
            var addinModel = new AddinModel(new VsSolution(applicationDte.Solution));
            return new ToolWindow() {DataContext = addinModel};
        }
    }

    /// <summary>
    /// Interaction logic for ToolWindow.xaml
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public partial class ToolWindow : UserControl, IDispatch
    {
        public ToolWindow()
        {
            InitializeComponent();
        }
    }

    public class VsProject : IProject
    {
        private readonly Project _dteProject;
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Both properties query the automation object on every read rather than caching.
        /// </summary>
        public bool IsClr { get { return IsClrProject(_dteProject); } }
        public string OutputFileName { get { return GetAssemblyPath(); } }

        public VsProject(Project project)
        {
            _dteProject = project;
        }
        public static bool IsClrProject(Project project)
        {
            // A project counts as managed only if at least one reference carries one of these
            // public key tokens.
            var clrTokens = new HashSet<string>()
                               {
                                    "B77A5C561934E089",
                                    "B03F5F7F11D50A3A",
                                    "31BF3856AD364E35"
                               };

            // Projects whose Object is not a VSLangProj project, and projects with no references,
            // are treated as not managed.
            var clrProject = project.Object as VSLangProj.VSProject;
            if (clrProject != null)
            {
                return clrProject
                    .References
                    .Cast<VSLangProj.Reference>()
                    .Any(reference => clrTokens.Contains(reference.PublicKeyToken));
            }
            return false;
        }

        private string GetAssemblyPath()
        {
            try
            {
                var vsProject = _dteProject;

                if (vsProject.Properties == null) return String.Empty;
                var fullPath = vsProject.Properties.Item("FullPath").Value.ToString();

                // OutputPath comes from the active configuration, so the path follows the
                // configuration currently selected. If it is absolute, Path.Combine returns it
                // unchanged.
                var outputPath = vsProject.ConfigurationManager.ActiveConfiguration.Properties.Item("OutputPath").Value.ToString();
                var configFullNameParent = System.IO.Path.Combine(fullPath, outputPath);

                var outputFileName = vsProject.Properties.Item("OutputFileName").Value.ToString();
                var configFullName = System.IO.Path.Combine(configFullNameParent, outputFileName);

                // GetFullPath collapses any ".." segments, e.g. "C:\src\App\" + "bin\Debug\" +
                // "App.dll" gives "C:\src\App\bin\Debug\App.dll".
                fullPath = System.IO.Path.GetFullPath(configFullName);
                // An empty string means the output has not been built yet or a property could not
                // be read.
                if (System.IO.File.Exists(fullPath))
                {
                    return fullPath;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Empty;
        }
    }

    public class VsSolution : ISolution
    {
        /// <summary>
        /// Kind values are compared with ordinal, case-sensitive string equality.
        /// </summary>
        private const string ProjectKindSolutionFolder = "{66A26720-8FB5-11D2-AA7E-00C04F688DDE}";

        private readonly Solution _dteSolution;
        public Action BuildFinished { get; set; }
        public string FileName { get { return _dteSolution.FileName; } }
        /// <summary>
        /// Null until Refresh is first called.
        /// </summary>
        public IList<IProject> Projects { get; private set; }

        public VsSolution(Solution solution)
        {
            _dteSolution = solution;
        }
        public void Refresh()
        {
            var allProjects = new List<Project>();
            // Solution folders appear as projects at this level; they are expanded so that
            // projects nested in them are included.
            foreach (Project project in _dteSolution.Projects)
            {
                if (project.Kind == ProjectKindSolutionFolder)
                {
                    allProjects.AddRange(GetSolutionFolderProjects(project));
                }
                else
                {
                    allProjects.Add(project);
                }
            }

            // Each refresh replaces the list, so every project starts out selected again. Entries
            // are sorted by name.
            this.Projects = allProjects
                .Where(project => VsProject.IsClrProject(project))
                .OrderBy(project => project.Name)
                .Select(project => new VsProject(project) {Name = project.Name, IsSelected = true})
                .Cast<IProject>().ToList();
 
        }

        private static IEnumerable<Project> GetSolutionFolderProjects(Project solutionFolder)
        {
            // DTE collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= solutionFolder.ProjectItems.Count; i++)
            {
                var subProject = solutionFolder.ProjectItems.Item(i).SubProject;
                // Items that are not projects, such as files placed in a solution folder, have no
                // SubProject and are skipped.
                if (subProject == null)
                {
                    continue;
                }
                // Nested solution folders are walked recursively to any depth.
                if (subProject.Kind == ProjectKindSolutionFolder)
                {
                    foreach (Project project in GetSolutionFolderProjects(subProject))
                    {
                        yield return project;
                    }
                    continue;
                }
                yield return subProject;
            }
        }

        public void Build()
        {
            // Passing true waits until the build ends, so BuildFinished fires after the build,
            // whatever its result.
            _dteSolution.SolutionBuild.Build(true);
            // Copied to a local so a handler cleared between the check and the call is not invoked
            // as null.
            var buildFinished = this.BuildFinished;
            if (buildFinished != null)
            {
                buildFinished();
            }
        }
    }
}
