/*
 * These checks scan the app's source tree, found by walking up to the solution folder. The scan
 * strips comments from .cs files so that commented-out code is not counted. Every resource key
 * named as Class.Key must give non-blank text in the neutral culture and in uk. Every asset name
 * must be among the assembly's embedded manifest resources. Lower bounds on the counts make a scan
 * that finds too little fail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace LanreDex.Tests
{
    // Every string key and embedded asset that the app's sources name must be in the LanreDex assembly.
    public class ResourceTests
    {
        /// <summary>
        /// The assembly is reached through one of its generated resource types.
        /// </summary>
        static readonly Assembly App = typeof(LanreDex.Res.MapResource).Assembly;

        /// <summary>
        /// Resource lives at LanreDex.Resource; the others live under LanreDex.Res.
        /// </summary>
        static readonly string[] Classes = { "ChargingResource", "MenuResource", "PersonalDataResource", "ReportsResource",
            "BankCardsResource", "PaymentArchiveResource", "CarsResources", "MapResource", "Resource" };

        // The app's .cs (comments stripped, strings kept) and .xaml files, found from the repository root (the folder with LanreDex.sln).
        static IEnumerable<string> Sources()
        {
            // The search starts from the test output folder and climbs until LanreDex.sln is
            // beside it. It throws at the filesystem root.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "LanreDex.sln")))
                dir = dir.Parent ?? throw new InvalidOperationException("LanreDex.sln not found");
            return Directory.EnumerateFiles(Path.Combine(dir.FullName, "001_LanreDex", "src"), "*.*", SearchOption.AllDirectories)
                .Where(f => (f.EndsWith(".cs") && !f.EndsWith(".Designer.cs")) || f.EndsWith(".xaml"))
                .Select(f => f.EndsWith(".cs")
                    ? Regex.Replace(File.ReadAllText(f), @"@""(?:""""|[^""])*""|""(?:\\.|[^""\\\n])*""|'(?:\\.|[^'\\])'|/\*.*?\*/|//[^\n]*",
                        m => m.Value.StartsWith("/") ? "" : m.Value, RegexOptions.Singleline)
                    : File.ReadAllText(f));
        }

        [Fact]
        public void EveryStringKeyTheCodeUsesHasEnglishText()
        {
            // The lookbehind rejects names that are part of a longer identifier or a different
            // qualified path, such as XMapResource.Title. The optional LanreDex. and Res. prefixes
            // are still allowed.
            var use = new Regex(@"(?<![\w.])(?:LanreDex\.)?(?:Res\.)?(" + string.Join("|", Classes) + @")\.(\w+)");
            var keys = Sources().SelectMany(s => use.Matches(s)).Select(m => (Class: m.Groups[1].Value, Key: m.Groups[2].Value))
                .Where(k => k.Key != "Culture" && k.Key != "ResourceManager").Distinct().ToList();
            // The lower bound makes a wrong folder or a broken pattern fail instead of passing
            // with nothing checked.
            Assert.True(keys.Count > 300, $"only {keys.Count} keys found");

            var missing = new List<string>();
            foreach (var k in keys)
            {
                // Passing true makes a missing class throw instead of returning null.
                var type = App.GetType(k.Class == "Resource" ? "LanreDex.Resource" : "LanreDex.Res." + k.Class, true);
                var rm = (ResourceManager)type.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.Static).GetValue(null);
                // English is the neutral text; any other culture falls back to it.
                foreach (var culture in new[] { CultureInfo.InvariantCulture, new CultureInfo("uk") })
                    if (string.IsNullOrWhiteSpace(rm.GetString(k.Key, culture)))
                        missing.Add($"{k.Class}.{k.Key} ({culture.Name})");
            }
            Assert.Empty(missing);
        }

        [Fact]
        public void EveryEmbeddedAssetTheCodeNamesIsInTheAssembly()
        {
            var names = Sources().SelectMany(s => Regex.Matches(s, @"(?:resource://|"")(LanreDex\.(?:Assets|Images)\.[^""<>\s]+)"))
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            Assert.True(names.Count > 200, $"only {names.Count} asset names found");
            // Except leaves any named asset that is not embedded.
            Assert.Empty(names.Except(App.GetManifestResourceNames()));
        }
    }
}
