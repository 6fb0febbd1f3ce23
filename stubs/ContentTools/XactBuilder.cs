// Stand-in for XACT's authoring tool, which does not run here: writes the three compiled banks
// that MonoGame's XACT classes read (jewels.xgs, WaveBank.xwb, SoundBank.xsb) from a folder of
// plain 16-bit PCM WAV files. Each WAV becomes one wave and one simple cue of the same name in
// category "Default". A public per-cue variable "Pitch" drives the pitch of the "remove" cue
// through a curve: 0 plays it as recorded and every 400 raises it by an octave, up to one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

static class XactBuilder
{
    const string WaveBankName = "WaveBank";
    const float PitchCurveEnd = 400;

    class Wave
    {
        public string Name;
        public int Channels;
        public int Rate;
        public byte[] Data;
    }

    public static void Build(string wavFolder, string outFolder)
    {
        List<Wave> waves = new List<Wave>();
        string[] files = Directory.GetFiles(wavFolder, "*.wav");
        Array.Sort(files, StringComparer.Ordinal);
        foreach (string file in files)
            waves.Add(ReadWav(file));

        Directory.CreateDirectory(outFolder);
        uint pitchCurveOffset = WriteSettings(Path.Combine(outFolder, "jewels.xgs"));
        WriteWaveBank(Path.Combine(outFolder, "WaveBank.xwb"), waves);
        WriteSoundBank(Path.Combine(outFolder, "SoundBank.xsb"), waves, pitchCurveOffset);
    }

    static Wave ReadWav(string file)
    {
        using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
        {
            Wave wave = new Wave { Name = Path.GetFileNameWithoutExtension(file) };
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF")
                throw new InvalidDataException(file + " is not a WAV file");
            r.ReadInt32();
            r.ReadBytes(4);          // "WAVE"
            while (wave.Data == null)
            {
                string chunk = Encoding.ASCII.GetString(r.ReadBytes(4));
                int size = r.ReadInt32();
                if (chunk == "fmt ")
                {
                    byte[] fmt = r.ReadBytes(size);
                    if (BitConverter.ToInt16(fmt, 0) != 1 || BitConverter.ToInt16(fmt, 14) != 16)
                        throw new InvalidDataException(file + " is not 16-bit PCM");
                    wave.Channels = BitConverter.ToInt16(fmt, 2);
                    wave.Rate = BitConverter.ToInt32(fmt, 4);
                }
                else if (chunk == "data")
                    wave.Data = r.ReadBytes(size);
                else
                    r.ReadBytes(size + (size & 1));
            }
            return wave;
        }
    }

    static void WriteHeaderTimes(BinaryWriter w)
    {
        w.Write((ushort)0);          // crc
        w.Write(0u);                 // last modified, low
        w.Write(0u);                 // last modified, high
        w.Write((byte)1);            // platform
    }

    /// <summary>
    /// The global settings: one category, one variable and the curve from it to pitch.
    /// </summary>
    /// <returns>the file offset of the pitch curve, by which the sound bank names it</returns>
    static uint WriteSettings(string file)
    {
        const uint headerSize = 77;
        const uint categoriesOffset = headerSize;            // 1 category of 10 bytes
        const uint variablesOffset = categoriesOffset + 10;   // 1 variable of 13 bytes
        const uint curvesOffset = variablesOffset + 13;       // 1 curve with 2 points
        const uint categoryNamesOffset = curvesOffset + 5 + 2 * 9;
        byte[] categoryName = Encoding.ASCII.GetBytes("Default\0");
        uint variableNamesOffset = categoryNamesOffset + (uint)categoryName.Length;

        using (BinaryWriter w = new BinaryWriter(File.Create(file)))
        {
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)46);         // tool version
            w.Write((ushort)42);         // format version
            WriteHeaderTimes(w);
            w.Write((ushort)1);          // categories
            w.Write((ushort)1);          // variables
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)1);          // curves
            w.Write((ushort)0);          // DSP presets
            w.Write((ushort)0);          // DSP parameters
            w.Write(categoriesOffset);
            w.Write(variablesOffset);
            w.Write(0u);
            w.Write(0u);
            w.Write(0u);
            w.Write(0u);
            w.Write(categoryNamesOffset);
            w.Write(variableNamesOffset);
            w.Write(curvesOffset);
            w.Write(0u);
            w.Write(0u);

            // Category "Default": no instance limit, no fades, volume 0 dB, public.
            w.Write((byte)0xff);
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((byte)0);
            w.Write((ushort)0);
            w.Write((byte)0xb4);
            w.Write((byte)0x02);

            // Variable "Pitch": public (0x01), one per cue (0x04).
            w.Write((byte)0x05);
            w.Write(0f);
            w.Write(0f);
            w.Write(PitchCurveEnd);

            // Curve: variable 0 to pitch (parameter 1), linear from 0 to an octave (1000).
            w.Write((ushort)0);
            w.Write((byte)2);
            w.Write((ushort)1);
            w.Write(0f);
            w.Write(0f);
            w.Write((byte)0);
            w.Write(PitchCurveEnd);
            w.Write(1000f);
            w.Write((byte)0);

            w.Write(categoryName);
            w.Write(Encoding.ASCII.GetBytes("Pitch\0"));
        }
        return curvesOffset;
    }

    static void WriteWaveBank(string file, List<Wave> waves)
    {
        const int headerSize = 52;
        const int bankDataSize = 84;
        const int entrySize = 24;
        int entriesOffset = headerSize + bankDataSize;
        int dataOffset = entriesOffset + entrySize * waves.Count;
        int dataLength = 0;
        foreach (Wave wave in waves)
            dataLength += wave.Data.Length;

        using (BinaryWriter w = new BinaryWriter(File.Create(file)))
        {
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(44);                 // version
            w.Write(44);                 // header version
            // Segments: bank data, entries, seek tables, entry names, wave data.
            w.Write(headerSize); w.Write(bankDataSize);
            w.Write(entriesOffset); w.Write(entrySize * waves.Count);
            w.Write(0); w.Write(0);
            w.Write(0); w.Write(0);
            w.Write(dataOffset); w.Write(dataLength);

            w.Write(0);                  // flags: in memory, not compact
            w.Write(waves.Count);
            w.Write(Name64(WaveBankName));
            w.Write(entrySize);
            w.Write(0);                  // entry name size
            w.Write(4);                  // alignment

            int offset = 0;
            foreach (Wave wave in waves)
            {
                // Format: PCM (0) in bits 0-1, channels in 2-4, rate in 5-22, block alignment in
                // 23-30, 16 bits per sample in bit 31.
                int blockAlign = wave.Channels * 2;
                int format = (wave.Channels << 2) | (wave.Rate << 5) | (blockAlign << 23) | (1 << 31);
                w.Write(0);
                w.Write(format);
                w.Write(offset);
                w.Write(wave.Data.Length);
                w.Write(0);
                w.Write(0);
                offset += wave.Data.Length;
            }
            foreach (Wave wave in waves)
                w.Write(wave.Data);
        }
    }

    static void WriteSoundBank(string file, List<Wave> waves, uint pitchCurveOffset)
    {
        const int headerSize = 74;
        MemoryStream names = new MemoryStream();
        foreach (Wave wave in waves)
        {
            byte[] name = Encoding.ASCII.GetBytes(wave.Name + "\0");
            names.Write(name, 0, name.Length);
        }
        uint waveBankNamesOffset = headerSize;
        uint cueNamesOffset = waveBankNamesOffset + 64;
        uint cuesOffset = cueNamesOffset + (uint)names.Length;
        uint soundsOffset = cuesOffset + 5 * (uint)waves.Count;

        using (BinaryWriter w = new BinaryWriter(File.Create(file)))
        {
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)46);         // tool version
            w.Write((ushort)43);         // format version
            WriteHeaderTimes(w);
            w.Write((ushort)waves.Count);    // simple cues
            w.Write((ushort)0);              // complex cues
            w.Write((ushort)0);
            w.Write((ushort)waves.Count);    // all cues
            w.Write((byte)1);                // wave banks
            w.Write((ushort)waves.Count);    // sounds
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            w.Write(cuesOffset);
            w.Write(0u);
            w.Write(cueNamesOffset);
            w.Write(0u);
            w.Write(0u);
            w.Write(0u);
            w.Write(waveBankNamesOffset);
            w.Write(0u);
            w.Write(0u);
            w.Write(soundsOffset);

            w.Write(Name64(WaveBankName));
            w.Write(names.ToArray());

            // Each simple cue points at its sound; sounds with the pitch curve are 7 bytes longer.
            uint soundOffset = soundsOffset;
            foreach (Wave wave in waves)
            {
                w.Write((byte)0);
                w.Write(soundOffset);
                soundOffset += wave.Name == "remove" ? 19u : 12u;
            }
            for (int i = 0; i < waves.Count; i++)
            {
                bool pitched = waves[i].Name == "remove";
                w.Write((byte)(pitched ? 0x02 : 0x00));  // simple sound, with curves or not
                w.Write((ushort)0);          // category "Default"
                w.Write((byte)0xb4);         // volume 0 dB
                w.Write((short)0);           // pitch
                w.Write((byte)0);            // priority
                w.Write((ushort)0);          // filter
                w.Write((ushort)i);          // wave
                w.Write((byte)0);            // wave bank
                if (pitched)
                {
                    w.Write((ushort)7);
                    w.Write((byte)1);
                    w.Write(pitchCurveOffset);
                }
            }
        }
    }

    static byte[] Name64(string name)
    {
        byte[] bytes = new byte[64];
        Encoding.ASCII.GetBytes(name, 0, name.Length, bytes, 0);
        return bytes;
    }
}
