using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The forms' pages (008's h5, as shipped beside the program): each page, with the shared scripts
    /// it loads, defines every function its form invokes, and reaches through window.external only
    /// the public methods and properties its form has.
    /// </summary>
    public class ViewsTests
    {
        static string Src()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "PriraVio", "src")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "PriraVio", "src");
        }

        static IEnumerable<string> All(string text, string pattern) =>
            Regex.Matches(text, pattern).Cast<Match>().Select(m => m.Groups[1].Value).Distinct();

        /// <summary>Every form that loads a page.</summary>
        public static IEnumerable<object[]> Forms() =>
            Directory.GetFiles(Src(), "*.cs").Where(f => Regex.IsMatch(File.ReadAllText(f), "\"h5/\\w+\\.html\""))
                .Select(f => new object[] { Path.GetFileNameWithoutExtension(f) });

        [Theory]
        [MemberData(nameof(Forms))]
        public void PageHoldsWhatItsFormUses(string form)
        {
            string code = File.ReadAllText(Path.Combine(Src(), form + ".cs"));
            string h5 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "h5");
            string html = File.ReadAllText(Path.Combine(h5, Regex.Match(code, "\"h5/(\\w+\\.html)\"").Groups[1].Value));
            string script = html + string.Concat(All(html, "<script src=\"([^\"]+)\"").Select(s => File.ReadAllText(Path.Combine(h5, s))));

            var functions = All(script, @"function\s+(\w+)\s*\(").ToList();
            Assert.Empty(All(code, "InvokeScript\\(\"(\\w+)\"").Except(functions));

            var members = Type.GetType("PriraVio.Ywbl." + form + ", GarvedexSeal", true)
                .GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            var methods = members.OfType<MethodInfo>().Where(m => !m.IsSpecialName).Select(m => m.Name);
            var properties = members.OfType<PropertyInfo>().Select(p => p.Name);
            Assert.Empty(All(script, @"window\.external\.(\w+)\s*\(").Except(methods));
            Assert.Empty(All(script, @"window\.external\.(\w+)\b(?!\s*\()").Except(properties));
        }
    }
}
