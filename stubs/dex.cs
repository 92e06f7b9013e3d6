// Stand-in for the maker's data-exchange library (the Dex* types, tps text and memory), which is
// not served anywhere. Only what the converter reads or calls is here; DexParsersLoader.Load reads
// the plain text form of a data set that the README describes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using tps;
using tps.ie;

namespace tps_text
{
    internal unsafe struct WideString { internal char* chars; }
    internal unsafe struct Utf8String { internal byte* bytes; internal long length; }
}

namespace tps_mem
{
    internal struct cy { }
    internal struct dd { }
    internal struct ql { }
}

namespace tps
{
    internal struct C2dPos { internal double x, y; }
    internal struct C2dLine { internal C2dPos start, end; }
    internal unsafe struct CTpsStringUtf8 { internal byte* bytes; internal long length; }
}

namespace tps.ie
{
    internal struct TObjIds { internal std.vector<int> ids; }
    internal struct ka { internal std.vector<int> ids; }
    internal struct AlntElementFlags { internal int m_flags; }
    internal struct CGenericSegment { internal TObjIds objIds; }
    internal struct CGenericIp { internal CGenericSegment segment; }
    internal unsafe struct DexVerticalAlignment { internal CGenericIp* ips; internal long count; }
    internal struct Embeded { internal DexVerticalAlignment alignment; }

    internal unsafe struct DexCurve
    {
        internal enum ECurveDataType { StartRadius, EndRadius }
        internal fixed double values[2];
    }

    internal unsafe struct DexSpiral
    {
        internal enum ESpiralDataType { StartRadius, EndRadius }
        internal fixed double values[2];
    }

    internal struct DexLongSection
    {
        internal enum ELSType { Design, Existing }
        internal tps_text.WideString name;
        internal ELSType type;
    }

    internal unsafe struct DexBreakline
    {
        internal enum EDexBreaklineType { Soft, Hard }
        internal EDexBreaklineType type;
        internal C2dPos* points;
        internal long count;
    }

    internal unsafe struct DexDraw
    {
        internal tps_text.WideString name;
        internal uint level;
        internal byte isDefault;
        internal DexDraw* next;
    }

    internal unsafe struct DexDrawDictionary
    {
        internal DexDataset* dataset;
        internal DexDraw* first;
        internal DexDraw* defaultDraw;
        internal int count;
    }

    internal unsafe struct DexDataset
    {
        internal std.LongSectionVector longSections;
        internal boost.shared_ptr<DexBreakline>* breaklines;
        internal long breaklineCount;
        internal C2dPos* points;
        internal long pointCount;
        internal DexDrawDictionary* draw;
    }

    internal unsafe struct DexParsersLoader
    {
        internal DexDataset* dataset;

        /// <summary>
        /// Reads a data set, one record a line; a null file gives an empty data set.
        /// </summary>
        internal static DexParsersLoader* Load(string file)
        {
            var sections = new List<nint>();
            var breaklines = new List<boost.shared_ptr<DexBreakline>>();
            var points = new List<C2dPos>();
            foreach (string line in file == null ? [] : File.ReadLines(file))
            {
                switch (line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    case [] or [['#', ..], ..]:
                        break;
                    case ["longsection", var name, var type]:
                        DexLongSection* section = icm.UtilityNative.New<DexLongSection>();
                        section->name = icm.UtilityNative.Text(name);
                        section->type = TypeOf<DexLongSection.ELSType>(type);
                        sections.Add((nint)section);
                        break;
                    case ["breakline", var type, .. var xy] when xy.Length >= 2 && xy.Length % 2 == 0:
                        DexBreakline.EDexBreaklineType breaklineType = TypeOf<DexBreakline.EDexBreaklineType>(type);
                        DexBreakline* breakline = icm.UtilityNative.New<DexBreakline>();
                        icm.UtilityNative.InitBreakline(null, breakline, &breaklineType);
                        var positions = new List<C2dPos>();
                        for (int i = 0; i < xy.Length; i += 2)
                        {
                            positions.Add(Pos(xy[i], xy[i + 1]));
                        }
                        breakline->points = icm.UtilityNative.Copy(positions);
                        breakline->count = positions.Count;
                        // Only px is set, so no use count comes with the pointer, unlike a
                        // boost::shared_ptr built from a raw pointer, which allocates one.
                        breaklines.Add(new boost.shared_ptr<DexBreakline> { px = breakline });
                        break;
                    case ["point", var x, var y]:
                        points.Add(Pos(x, y));
                        break;
                    default:
                        throw new FormatException($"Bad record in {file}: {line}");
                }
            }
            DexDataset* ds = icm.UtilityNative.New<DexDataset>();
            ds->longSections._Myfirst = (DexLongSection**)icm.UtilityNative.Copy(sections);
            ds->longSections._Mylast = ds->longSections._Myend = ds->longSections._Myfirst + sections.Count;
            ds->breaklines = icm.UtilityNative.Copy(breaklines);
            ds->breaklineCount = breaklines.Count;
            ds->points = icm.UtilityNative.Copy(points);
            ds->pointCount = points.Count;
            DexParsersLoader* loader = icm.UtilityNative.New<DexParsersLoader>();
            loader->dataset = ds;
            return loader;
        }

        static T TypeOf<T>(string s) where T : struct, Enum
        {
            return Enum.TryParse(s, true, out T value) && Enum.IsDefined(value) ? value : throw new FormatException($"Unknown {typeof(T).Name}: {s}");
        }

        static C2dPos Pos(string x, string y)
        {
            return new C2dPos { x = double.Parse(x, CultureInfo.InvariantCulture), y = double.Parse(y, CultureInfo.InvariantCulture) };
        }
    }
}

namespace icm
{
    internal static unsafe partial class UtilityNative
    {
        internal static T* New<T>() where T : unmanaged
        {
            return (T*)NativeMemory.AllocZeroed((nuint)sizeof(T));
        }

        internal static T* Copy<T>(List<T> list) where T : unmanaged
        {
            T* p = (T*)tps_operator_new((ulong)(list.Count * sizeof(T)));
            CollectionsMarshal.AsSpan(list).CopyTo(new Span<T>(p, list.Count));
            return p;
        }

        /// <summary>
        /// A native copy of s, ended by a null char.
        /// </summary>
        internal static tps_text.WideString Text(string s)
        {
            char* chars = (char*)tps_operator_new((ulong)(s.Length + 1) * 2UL);
            s.AsSpan().CopyTo(new Span<char>(chars, s.Length));
            chars[s.Length] = '\0';
            return new tps_text.WideString { chars = chars };
        }

        internal static void* tps_operator_new(ulong size)
        {
            return NativeMemory.Alloc((nuint)size);
        }

        internal static void tps_operator_delete(void* p)
        {
            NativeMemory.Free(p);
        }

        internal static char* GetChars(tps_text.WideString* text)
        {
            return text != null ? text->chars : null;
        }

        internal static void AssignUtf8(tps_text.Utf8String* self, tps_text.Utf8String* src)
        {
            byte* bytes = (byte*)tps_operator_new((ulong)src->length + 1UL);
            Buffer.MemoryCopy(src->bytes, bytes, src->length, src->length);
            bytes[src->length] = 0;
            tps_operator_delete(self->bytes);
            self->bytes = bytes;
            self->length = src->length;
        }

        internal static void SetCurveValue(DexCurve* fig, DexCurve.ECurveDataType type, double value)
        {
            fig->values[(int)type] = value;
        }

        internal static void SetSpiralValue(DexSpiral* fig, DexSpiral.ESpiralDataType type, double value)
        {
            fig->values[(int)type] = value;
        }

        internal static void InitBreakline(tps_mem.cy* al, DexBreakline* p, DexBreakline.EDexBreaklineType* type)
        {
            *p = new DexBreakline { type = *type };
        }

        internal static void DestroySegment(CGenericSegment* segment)
        {
            FreeVector(&segment->objIds.ids);
        }

        internal static void DestroyAlignment(DexVerticalAlignment* alignment)
        {
            for (long i = 0; i < alignment->count; i++)
            {
                DestroySegment(&alignment->ips[i].segment);
            }
            tps_operator_delete(alignment->ips);
            alignment->ips = null;
            alignment->count = 0;
        }

        internal static DexDataset* GetDataset(DexParsersLoader* loader)
        {
            return loader->dataset;
        }

        internal static DexDrawDictionary* NewDrawDictionary(DexDataset* ds)
        {
            DexDrawDictionary* dict = New<DexDrawDictionary>();
            dict->dataset = ds;
            ds->draw = dict;
            return dict;
        }

        internal static void AddDraw(DexDrawDictionary* dict, DexDraw* draw)
        {
            DexDraw** last = &dict->first;
            while (*last != null)
            {
                last = &(*last)->next;
            }
            *last = draw;
            dict->count++;
            if (draw->isDefault != 0 && dict->defaultDraw == null)
            {
                dict->defaultDraw = draw;
            }
        }

        internal static DexDraw* GetDefaultDraw(DexDrawDictionary* dict)
        {
            return dict->defaultDraw;
        }

        internal static int GetDrawCount(DexDrawDictionary* dict)
        {
            return dict->count;
        }
    }
}
