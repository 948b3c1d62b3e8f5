// Post-build step: points an assembly's calls of Marshal.ReleaseComObject/FinalReleaseComObject/IsComObject/GetActiveObject,
// and the ldtoken of Marshal that dynamic call sites use, at ComRelease.Marshal (ComRelease.dll). Rewrites the assembly in place.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace ComRelease.Rewriter
{
    internal static class Program
    {
        private const string MarshalName = "System.Runtime.InteropServices.Marshal";

        private static int Main(string[] args)
        {
            if (args.Length != 2) { Console.Error.WriteLine("usage: Rewriter <assembly> <ComRelease.dll>"); return 2; }
            string path = Path.GetFullPath(args[0]), pdb = Path.ChangeExtension(path, ".pdb");

            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Path.GetDirectoryName(path));
            resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(args[1])));
            ModuleDefinition standIn = ModuleDefinition.ReadModule(args[1], new ReaderParameters { InMemory = true, AssemblyResolver = resolver });
            TypeDefinition marshal = standIn.GetType("ComRelease.Marshal");

            ModuleDefinition module = Read(path, pdb, resolver, out bool symbols);
            TypeReference marshalRef = module.ImportReference(marshal);
            int calls = 0, tokens = 0;
            foreach (MethodDefinition method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody))
            {
                foreach (Instruction ins in method.Body.Instructions)
                {
                    if (ins.Operand is MethodReference mr && mr.DeclaringType.FullName == MarshalName)
                    {
                        MethodDefinition target = marshal.Methods.FirstOrDefault(m => m.Name == mr.Name && m.Parameters.Count == mr.Parameters.Count);
                        if (target == null) continue;
                        ins.Operand = module.ImportReference(target);
                        calls++;
                    }
                    else if (ins.OpCode == OpCodes.Ldtoken && ins.Operand is TypeReference tr && tr.FullName == MarshalName)
                    {
                        ins.Operand = marshalRef;
                        tokens++;
                    }
                }
            }

            string tmp = path + ".tmp", tmpPdb = pdb + ".tmp";
            using (var pdbStream = symbols ? File.Create(tmpPdb) : null)
                module.Write(tmp, symbols ? new WriterParameters { WriteSymbols = true, SymbolWriterProvider = new PortablePdbWriterProvider(), SymbolStream = pdbStream } : new WriterParameters());
            module.Dispose();
            File.Copy(tmp, path, true); File.Delete(tmp);
            if (symbols) { File.Copy(tmpPdb, pdb, true); File.Delete(tmpPdb); }
            Console.WriteLine($"ComRelease: {Path.GetFileName(path)}: {calls} calls, {tokens} ldtoken rewritten");
            return 0;
        }

        /// <summary>Reads the assembly into memory (the file stays unlocked), with its portable pdb if it has one.</summary>
        private static ModuleDefinition Read(string path, string pdb, IAssemblyResolver resolver, out bool symbols)
        {
            symbols = File.Exists(pdb);
            if (symbols)
            {
                try
                {
                    return ModuleDefinition.ReadModule(path, new ReaderParameters
                    {
                        InMemory = true, AssemblyResolver = resolver, ReadSymbols = true,
                        SymbolReaderProvider = new PortablePdbReaderProvider(), SymbolStream = new MemoryStream(File.ReadAllBytes(pdb))
                    });
                }
                catch (Exception) { symbols = false; }
            }
            return ModuleDefinition.ReadModule(path, new ReaderParameters { InMemory = true, AssemblyResolver = resolver });
        }
    }
}
