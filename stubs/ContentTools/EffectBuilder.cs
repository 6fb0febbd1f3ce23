// Stand-in for MonoGame's effect compiler, which needs Windows' DirectX shader compiler: writes the
// effect file (.xnb holding MGFX for OpenGL) that MonoGame's EffectReader loads, from a GLSL
// fragment shader. The effect has one technique with one pass that keeps SpriteBatch's vertex
// shader. Each "uniform vec4 Name;" or "uniform vec4 Name[N];" becomes a float parameter in a
// constant buffer of its own, and each "uniform sampler2D Name;" a texture parameter read on the
// texture slot of its place among the samplers.
//   ContentTools effect <shader.glsl> <out.xnb>
//   ContentTools xact <folder of WAV files> <output folder>    (see XactBuilder.cs)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

static class EffectBuilder
{
    static int Main(string[] args)
    {
        if (args.Length == 3 && args[0] == "effect")
            BuildEffect(args[1], args[2]);
        else if (args.Length == 3 && args[0] == "xact")
            XactBuilder.Build(args[1], args[2]);
        else
        {
            Console.Error.WriteLine("usage: ContentTools effect <shader.glsl> <out.xnb> | xact <wav folder> <out folder>");
            return 1;
        }
        return 0;
    }

    class Parameter
    {
        public string Name;
        public bool IsTexture;
        public int Elements;
    }

    static void BuildEffect(string shaderFile, string outFile)
    {
        string glsl = File.ReadAllText(shaderFile);
        List<Parameter> parameters = new List<Parameter>();
        foreach (Match m in Regex.Matches(glsl, @"uniform\s+(vec4|sampler2D)\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*;"))
            parameters.Add(new Parameter
            {
                Name = m.Groups[2].Value,
                IsTexture = m.Groups[1].Value == "sampler2D",
                Elements = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0
            });

        MemoryStream effect = new MemoryStream();
        BinaryWriter w = new BinaryWriter(effect);
        byte[] code = Encoding.ASCII.GetBytes(glsl);
        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        w.Write((byte)10);           // MGFX version
        w.Write((byte)0);            // OpenGL profile
        w.Write(Hash(code));         // effects are cached by this key

        // One constant buffer per float parameter, named after it: MonoGame sets it on OpenGL
        // with glUniform4fv on the uniform of that name, a row of 16 bytes per element.
        List<int> buffers = new List<int>();
        for (int i = 0; i < parameters.Count; i++)
            if (!parameters[i].IsTexture)
                buffers.Add(i);
        w.Write(buffers.Count);
        foreach (int i in buffers)
        {
            w.Write(parameters[i].Name);
            w.Write((short)(16 * Math.Max(1, parameters[i].Elements)));
            w.Write(1);
            w.Write(i);
            w.Write((ushort)0);
        }

        // The pixel shader.
        w.Write(1);
        w.Write(false);
        w.Write(code.Length);
        w.Write(code);
        int slot = 0;
        w.Write((byte)(parameters.Count - buffers.Count));
        for (int i = 0; i < parameters.Count; i++)
        {
            if (!parameters[i].IsTexture)
                continue;
            w.Write((byte)0);        // 2D sampler
            w.Write((byte)slot);     // texture slot
            w.Write((byte)slot++);   // sampler slot
            w.Write(false);          // no sampler state of its own
            w.Write(parameters[i].Name);
            w.Write((byte)i);
        }
        w.Write((byte)buffers.Count);
        for (int b = 0; b < buffers.Count; b++)
            w.Write((byte)b);
        w.Write((byte)0);            // attributes: none in a pixel shader

        w.Write(parameters.Count);
        foreach (Parameter p in parameters)
        {
            if (p.IsTexture)
                WriteParameter(w, p.Name, 3, 7, 0, 0);
            else
            {
                WriteParameter(w, p.Name, 1, 3, 1, 4);
                w.Write(p.Elements);
                for (int e = 0; e < p.Elements; e++)
                {
                    WriteParameter(w, "", 1, 3, 1, 4);
                    w.Write(0);      // no elements
                    w.Write(0);      // no struct members
                    w.Write(new byte[16]);
                }
                w.Write(0);          // no struct members
                if (p.Elements == 0)
                    w.Write(new byte[16]);
                continue;
            }
            w.Write(0);
            w.Write(0);
        }

        // One technique with one pass: no vertex shader of its own, pixel shader 0, no states.
        w.Write(1);
        w.Write("Technique1");
        w.Write(0);
        w.Write(1);
        w.Write("Pass1");
        w.Write(0);
        w.Write(-1);
        w.Write(0);
        w.Write(false);
        w.Write(false);
        w.Write(false);
        w.Write(Encoding.ASCII.GetBytes("MGFX"));

        WriteXnb(outFile, "Microsoft.Xna.Framework.Content.EffectReader", effect.ToArray());
    }

    static void WriteParameter(BinaryWriter w, string name, byte parameterClass, byte type, byte rows, byte columns)
    {
        w.Write(parameterClass);
        w.Write(type);
        w.Write(name);
        w.Write("");                 // semantic
        w.Write(0);                  // annotations
        w.Write(rows);
        w.Write(columns);
    }

    /// <summary>
    /// Wraps the data of one asset in an uncompressed DesktopGL .xnb for the named reader.
    /// </summary>
    static void WriteXnb(string outFile, string reader, byte[] data)
    {
        MemoryStream body = new MemoryStream();
        BinaryWriter w = new BinaryWriter(body);
        w.Write7BitEncodedInt(1);
        w.Write(reader);
        w.Write(0);
        w.Write7BitEncodedInt(0);    // shared resources
        w.Write7BitEncodedInt(1);    // the asset, read by reader 0
        w.Write(data.Length);
        w.Write(data);

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outFile)));
        using (BinaryWriter file = new BinaryWriter(File.Create(outFile)))
        {
            file.Write(Encoding.ASCII.GetBytes("XNBd"));
            file.Write((byte)5);
            file.Write((byte)0);
            file.Write((int)(10 + body.Length));
            file.Write(body.ToArray());
        }
    }

    static int Hash(byte[] data)
    {
        uint hash = 2166136261;
        foreach (byte b in data)
            hash = (hash ^ b) * 16777619;
        return (int)hash;
    }
}
