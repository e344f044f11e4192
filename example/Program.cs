/*
 * Wires up a small startup run and prints each stage to the console. Two GameObjects carry
 * provider components, and a ProcessProviderGroup is configured through its private fields. A
 * DefaultProcessor then runs a fixed list of steps while reporting start, completion, errors and
 * coarse progress. The steps cover a plain action, an awaited action, a timed delay, loading two
 * temp-file assets, two parallel actions and the group's combined process. The group must be
 * configured before GetProcess is called, because that call reads the fields set here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Mosaic.Assets.Runtime.Abstractions;
using Mosaic.Processing.Runtime;
using Mosaic.Processing.Runtime.Abstractions;
using UnityEngine;

namespace Mosaic.Processing.Example
{
    /// <summary>
    /// Starts the library as a game's startup code would; the host's scene part is done on the
    /// UnityEngine stand-in.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            var audio = new GameObject("Audio");
            audio.AddComponent<AudioProvider>();
            var saves = new GameObject("Saves");
            saves.AddComponent<SaveDataProvider>();

            // Unity's serializer fills the group's private fields; reflection does the same here.
            var group = new ProcessProviderGroup();
            // If a field name here does not match, GetField returns null and SetValue throws a
            // NullReferenceException, so these strings must track the group's private field names.
            SetSerializedField(group, "providers", new List<GameObject> { audio, saves });
            SetSerializedField(group, "groupName", "Scene providers");
            SetSerializedField(group, "processingMode", GroupProcessingMode.Sequential);

            // Kept in a variable so its Elapsed can be read after the run; the wrapper times the
            // half-second delay inside it.
            var delay = new LoadDurationMeasurementProcess(new DelayProcessable(0.5f));
            var processor = new DefaultProcessor();
            processor.OnStart += () => Console.WriteLine("OnStart");
            processor.OnComplete += () => Console.WriteLine("OnComplete");
            processor.OnError += exception => Console.WriteLine($"OnError: {exception.Message}");
            // Progress is printed only when it reaches the next tenth: a value of 0.37 passes
            // 1/10, prints, and sets nextTenth to (int)3.7 + 1 = 4, so nothing prints again until
            // 0.4. A jump past several tenths prints once.
            var nextTenth = 1;
            processor.Progress.OnValueChanged += value =>
            {
                if (value >= nextTenth / 10f)
                {
                    Console.WriteLine($"progress {value:0.00}");
                    nextTenth = (int)(value * 10f) + 1;
                }
            };

            // The array is built before ProcessAsync is called, so group.GetProcess runs, and any
            // failure in it throws, ahead of OnStart.
            await processor.ProcessAsync(new IProcessable[]
            {
                new ActionProcessable(() => Console.WriteLine("action: settings applied")),
                new AsyncActionProcessable(async token =>
                {
                    await Task.Delay(50, token);
                    Console.WriteLine("async action: services ready");
                }),
                delay,
                new AssetReferenceLoadProcessable(new TempFileAssetProvider()),
                new ParallelProcessable(new IProcessable[]
                {
                    new ActionProcessable(() => Console.WriteLine("parallel: shaders warmed")),
                    new ActionProcessable(() => Console.WriteLine("parallel: pools filled")),
                }),
                new SequentialProcessable(new[] { group.GetProcess() }),
            });

            Console.WriteLine($"delay took {delay.Elapsed.TotalSeconds:0.000} s");
        }

        private static void SetSerializedField(ProcessProviderGroup group, string name, object value)
        {
            typeof(ProcessProviderGroup)
                .GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(group, value);
        }
    }

    public sealed class AudioProvider : MonoBehaviour, IProcessProvider
    {
        public IProcess GetProcess()
        {
            // The steps run in the order they are added: mixer first, then banks.
            return new Process()
                .AddProcessable(new ActionProcessable(() => Console.WriteLine("audio: mixer loaded")))
                .AddProcessable(new ActionProcessable(() => Console.WriteLine("audio: banks loaded")));
        }
    }

    public sealed class SaveDataProvider : MonoBehaviour, IProcessProvider
    {
        public IProcess GetProcess()
        {
            return new Process()
                .AddProcessable(new ActionProcessable(() => Console.WriteLine("saves: slot list read")));
        }
    }

    /// <summary>
    /// Writes two small files to a temp folder and hands out references that read them.
    /// </summary>
    public sealed class TempFileAssetProvider : IAssetReferenceProvider
    {
        /// <summary>
        /// Each call creates the folder if needed and overwrites both files, so references always
        /// read the texts written here; the files are only read later, when a reference is loaded.
        /// </summary>
        public IReadOnlyList<IAssetReference> GetAssetReferences()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mosaic-example")).FullName;
            var references = new List<IAssetReference>();
            foreach (var (name, text) in new[] { ("levels.txt", "forest, cave"), ("strings.txt", "en, de") })
            {
                var path = Path.Combine(folder, name);
                File.WriteAllText(path, text);
                references.Add(new FileAssetReference(path));
            }

            return references;
        }
    }

    public sealed class FileAssetReference : IAssetReference
    {
        private readonly string _path;

        public FileAssetReference(string path)
        {
            _path = path;
        }

        public async Task LoadAsync()
        {
            var text = await File.ReadAllTextAsync(_path);
            Console.WriteLine($"asset: loaded {Path.GetFileName(_path)} ({text})");
        }
    }
}
