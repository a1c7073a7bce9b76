/*
 * Turns a rule's source text into a runnable ICompiledRule by pasting it in as the body of Execute
 * in a generated class, compiling that class in memory with the C# code provider and creating an
 * instance of it. If compilation fails, the error lines become the message of an
 * ArgumentException.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text;
using Microsoft.CSharp;
using DependencyAnalysis.DataModel;
using telnelor.DependencyAnalysis.CommonAddin.Models;

namespace telnelor.DependencyAnalysis.CommonAddin
{
	/// <summary>
	/// Compiles rules into .net assemblies
	/// </summary>
	public static class RuleCompiler
	{
		/// <summary>
		/// Because the rule source sits between Header and Footer, it must consist of statements
		/// valid inside a void method, and it can use Model, Verifier, Assert and Metrics directly.
		/// </summary>
		private const string Header = @"
using System;
using System.Linq;
using System.Text;
using DependencyAnalysis;
using DependencyAnalysis.DataModel;
using telnelor.DependencyAnalysis.CommonAddin.Models;

namespace telnelor.DependencyAnalysis.GeneratedRules
{
    public class <<name>> : ICompiledRule
    {
        public IDependencyModel Model { get; set; }

        public IVerifier Verifier { get; set; }

        public IAssert Assert { get; set; }

        public Metrics Metrics { get; set; }

        public void Execute()
        {
";
		private const string Footer = @"
        }
    }
}
";

		/// <summary>
		/// Compiles the given rule
		/// </summary>
		/// <param name="rule">The rule to compile</param>
		/// <returns>The compiled rule</returns>
		/// <exception cref="ArgumentException">Thrown if unable to compile the rule</exception>
		public static ICompiledRule Compile(IRuleDescriptor rule)
		{
			// The "N" format gives 32 hex digits without hyphens, so the class name is a valid C#
			// identifier.
			var className = "Rule" + Guid.NewGuid().ToString("N");
			var code = Header.Replace("<<name>>", className) +
			           rule.Source +
			           Footer;

			var csc = new CSharpCodeProvider(new Dictionary<string, string>() { { "CompilerVersion", "v4.0" } });

			var cp = new CompilerParameters
			{
				GenerateInMemory = true,
				GenerateExecutable = false
			};

			// The generated code names types from these assemblies, so each one is referenced by
			// its file location.
			cp.ReferencedAssemblies.Add(typeof(ICompiledRule).Assembly.Location);
			cp.ReferencedAssemblies.Add(typeof(IDependencyModel).Assembly.Location);
			cp.ReferencedAssemblies.Add(typeof(Microsoft.CSharp.RuntimeBinder.RuntimeBinderException).Assembly.Location);
			cp.ReferencedAssemblies.Add(typeof(System.Linq.IQueryable).Assembly.Location);
			cp.ReferencedAssemblies.Add(typeof(System.Windows.Expression).Assembly.Location);
			cp.ReferencedAssemblies.Add(typeof(Func<bool>).Assembly.Location);
			cp.ReferencedAssemblies.Add(typeof(ISet<bool>).Assembly.Location);

			var cr = csc.CompileAssemblyFromSource(cp, new[] { code });
			// Errors also holds warnings; only errors reject the rule.
			if (cr.Errors.HasErrors)
			{
				var sb = new StringBuilder();
				foreach (CompilerError o in cr.Errors) if (!o.IsWarning) sb.AppendLine(o.ToString());
				throw new ArgumentException(sb.ToString());
			}
			// The full name must match the namespace written in Header, or CreateInstance finds no
			// type.
			return cr.CompiledAssembly.CreateInstance("telnelor.DependencyAnalysis.GeneratedRules." + className) as ICompiledRule;
		}
	}
}
