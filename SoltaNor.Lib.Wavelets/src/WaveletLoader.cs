/*
 * Turns the biorthonormal and q-shift enum values into filter coefficient objects by reading
 * binary resources embedded in this assembly. Each ToWavelet extension maps an enum value to a
 * resource name part. The matching Load method passes that name and a type-specific reader to
 * ReadWavelet, which opens the resource stream and wraps it in a BinaryReader. The reader then
 * calls ReadArray once per filter in a fixed order. Nothing is cached, so every call reads the
 * resource again.
 */
using System;
using System.IO;
using System.Reflection;

namespace SoltaNor.Lib.Wavelets
{
    internal static class WaveletLoader
    {
        /// <summary>
        /// Loads the biorthonormal wavelet.
        /// </summary>
        /// <param name="name">The name: antonini, legall, near_sym_a, near_sym_b</param>
        /// <returns></returns>
        public static BiorthonormalWavelet LoadBiorthonormalWavelet(string name)
        {
            return ReadWavelet(name, ReadBiorthonormalWavelet); 
        }

        /// <summary>
        /// Loads the q-shift wavelet.
        /// </summary>
        /// <param name="name">The name: qshift_06, qshift_32, qshift_a, qshift_b, qshift_c, qshift_d</param>
        /// <returns></returns>
        public static QShiftWavelet LoadQShiftWavelet(string name)
        {
            return ReadWavelet(name, ReadQShiftWavelet);
        }

        static T ReadWavelet<T>(string resName, Func<BinaryReader, T> reader)
        {
            var ns = typeof(WaveletLoader).Namespace;
            // For "legall" this gives "SoltaNor.Lib.Wavelets.filter_legall.bin", which must equal
            // the embedded resource's manifest name exactly.
            var res = ns + ".filter_" + resName + ".bin";

            using (var str = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(res))
            using (var br = new BinaryReader(str))
                return reader(br);
        }

        static BiorthonormalWavelet ReadBiorthonormalWavelet(BinaryReader br)
        {
            // Object initializers run in written order, so this order must match the order of the
            // arrays in the file; swapping two lines assigns filters to the wrong fields.
            return new BiorthonormalWavelet
            {
                H0 = ReadArray(br),
                H1 = ReadArray(br),
                G0 = ReadArray(br),
                G1 = ReadArray(br),
            };
        }

        static QShiftWavelet ReadQShiftWavelet(BinaryReader br)
        {
            return new QShiftWavelet
            {
                H0A = ReadArray(br),
                H0B = ReadArray(br),
                H1A = ReadArray(br),
                H1B = ReadArray(br),
                G0A = ReadArray(br),
                G0B = ReadArray(br),
                G1A = ReadArray(br),
                G1B = ReadArray(br),
            };
        }

        /// <summary>
        /// Each array is stored as a 32-bit length followed by that many 8-byte doubles; a length
        /// of 5 consumes 4 + 40 = 44 bytes, leaving the reader at the next array.
        /// </summary>
        static double[] ReadArray(BinaryReader br)
        {
            var len = br.ReadInt32();
            var arr = new double[len];

            for (int i = 0; i < len; i++)
                arr[i] = br.ReadDouble();
            
            return arr;
        }

        public static BiorthonormalWavelet ToWavelet(this CommonBiorthonormalWaveletNames name)
        {
            switch (name)
            {
                case CommonBiorthonormalWaveletNames.Antonini: return LoadBiorthonormalWavelet("antonini");
                case CommonBiorthonormalWaveletNames.LeGall: return LoadBiorthonormalWavelet("legall");
                case CommonBiorthonormalWaveletNames.NearSym_5_7: return LoadBiorthonormalWavelet("near_sym_a");
                case CommonBiorthonormalWaveletNames.NearSym_13_19: return LoadBiorthonormalWavelet("near_sym_b");
                // Reached only by integers cast to the enum that match no named member.
                default: throw new ArgumentOutOfRangeException("name");
            }
        }

        public static QShiftWavelet ToWavelet(this CommonQShiftWaveletNames name)
        {
            switch (name)
            {
                case CommonQShiftWaveletNames.QShift6: return LoadQShiftWavelet("qshift_06");
                case CommonQShiftWaveletNames.QShift32: return LoadQShiftWavelet("qshift_32");
                case CommonQShiftWaveletNames.QShiftA: return LoadQShiftWavelet("qshift_a");
                case CommonQShiftWaveletNames.QShiftB: return LoadQShiftWavelet("qshift_b");
                case CommonQShiftWaveletNames.QShiftC: return LoadQShiftWavelet("qshift_c");
                case CommonQShiftWaveletNames.QShiftD: return LoadQShiftWavelet("qshift_d");
                default: throw new ArgumentOutOfRangeException("name");
            }
        }
    }
}
