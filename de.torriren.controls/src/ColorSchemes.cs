/*
 * Builds a fixed, name-keyed registry of colour schemes once, in the static constructor, before
 * any member of the class is first used. Each scheme is a FadeColorSource given an ordered list of
 * ColorBasePoint values. Callers either fetch one scheme by its exact name through GetScheme or
 * read the whole registry through Schemes. Both paths hand out the same stored instances, so every
 * caller shares each scheme object.
 */
using System;
using System.Collections.Generic;

namespace de.torriren.controls
{
    /// <summary>
    /// Holds no instance state; all data lives in the static dictionary filled by the static
    /// constructor.
    /// </summary>
    public static class ColorSchemes
    {

        /// <summary>
        /// The readonly modifier only fixes the reference; entries can still be added or removed by
        /// anyone holding the dictionary, including callers of Schemes. Keys use the default string
        /// comparer, so lookups are case-sensitive and exact.
        /// </summary>
        private static readonly Dictionary<String, IColorSource> colorSchemes;

        /// <summary>
        /// Runs once, before the first access to GetScheme or Schemes. Dictionary.Add throws on a
        /// duplicate key, so reusing an existing name here would make the type fail to initialise
        /// and every later use of the class throw.
        /// </summary>
        static ColorSchemes()
        {
            colorSchemes = new Dictionary<string, IColorSource>();

            // Every scheme is created with the same constructor argument, 1024, and then given its
            // base points.
            FadeColorSource schemeMh1 = new FadeColorSource(1024);
            // In every list here the first value of each point rises from 0 at the first point to
            // 1 at the last, and the final value of every point is 1. Stepped schemes hold the
            // other values constant across a band and let neighbouring bands meet over a gap of
            // only 0.0001. Here, 0 to 0.4999 is all zeros and 0.5 to 1 is all ones, giving two
            // flat bands.
            schemeMh1.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.4999f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.5f, 1f, 1f, 1f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
                }
            );
            // The key string is the lookup name used by GetScheme and the key callers see when
            // they enumerate Schemes.
            colorSchemes.Add("2 Graustufen", schemeMh1);

            // Three equal bands: 0 to 0.3332 at 0, 0.3333 to 0.6665 at 0.5, and 0.6666 to 1 at 1.
            FadeColorSource schemeMh2 = new FadeColorSource(1024);
            schemeMh2.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.3332f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.3333f, 0.5f, 0.5f, 0.5f, 1f),
                    new ColorBasePoint(0.6665f, 0.5f, 0.5f, 0.5f, 1f),
                    new ColorBasePoint(0.6666f, 1f, 1f, 1f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
                }
            );
            colorSchemes.Add("3 Graustufen", schemeMh2);

            // Four quarter-width bands stepping through 0, 0.33, 0.66 and 1. Each band ends at
            // x.x499 or x.x999 and the next starts 0.0001 later.
            FadeColorSource schemeMh3 = new FadeColorSource(1024);
            schemeMh3.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.2499f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.25f, 0.33f, 0.33f, 0.33f, 1f),
                    new ColorBasePoint(0.4999f, 0.33f, 0.33f, 0.33f, 1f),
                    new ColorBasePoint(0.5f, 0.66f, 0.66f, 0.66f, 1f),
                    new ColorBasePoint(0.7499f, 0.66f, 0.66f, 0.66f, 1f),
                    new ColorBasePoint(0.75f, 1f, 1f, 1f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
                }
            );
            colorSchemes.Add("4 Graustufen", schemeMh3);

            // Five bands, each 0.2 wide, holding 0, 0.25, 0.5, 0.75 and 1. For example, position
            // 0.45 falls in the 0.4 to 0.5999 band and so gets 0.5.
            FadeColorSource schemeMh4 = new FadeColorSource(1024);
            schemeMh4.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.1999f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.2f, 0.25f, 0.25f, 0.25f, 1f),
                    new ColorBasePoint(0.3999f, 0.25f, 0.25f, 0.25f, 1f),
                    new ColorBasePoint(0.4f, 0.5f, 0.5f, 0.5f, 1f),
                    new ColorBasePoint(0.5999f, 0.5f, 0.5f, 0.5f, 1f),
                    new ColorBasePoint(0.6f, 0.75f, 0.75f, 0.75f, 1f),
                    new ColorBasePoint(0.7999f, 0.75f, 0.75f, 0.75f, 1f),
                    new ColorBasePoint(0.8f, 1f, 1f, 1f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
                }
            );
            colorSchemes.Add("5 Graustufen", schemeMh4);

            // Only two points, so unlike the stepped schemes there is no flat band. The whole
            // range lies between all zeros at 0 and all ones at 1.
            FadeColorSource schemeMh5 = new FadeColorSource(1024);
            schemeMh5.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
                }
            );
            colorSchemes.Add("Grauverlauf", schemeMh5);

            // Mixes both styles. From 0 to 0.4999 the two end points differ, then a narrow band
            // from 0.5 to 0.5099 is held at (1, 0, 0). From 0.51 to 1 the end points differ again,
            // so only about one hundredth of the range is flat.
            FadeColorSource schemeJw1 = new FadeColorSource(1024);
            schemeJw1.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0.5f, 1f),
                    new ColorBasePoint(0.4999f, 1f, 1f, 1f, 1f),
                    new ColorBasePoint(0.5f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(0.5099f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(0.51f, 1f, 1f, 1f, 1f),
                    new ColorBasePoint(1f, 0.5f, 0f, 0f, 1f)
                }
            );
            colorSchemes.Add("Rote Linie", schemeJw1);

            // A smooth scheme with seven points. Neighbouring points are 0.15 or 0.2 apart, and
            // the point at 0.5 is all zeros in its first three colour values.
            FadeColorSource schemeJw2 = new FadeColorSource(1024);
            schemeJw2.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0.8f, 0.8f, 1f),
                    new ColorBasePoint(0.15f, 0f, 0.5f, 0.8f, 1f),
                    new ColorBasePoint(0.3f, 0f, 0f, 0.7f, 1f),
                    new ColorBasePoint(0.5f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.7f, 0.8f, 0f, 0f, 1f),
                    new ColorBasePoint(0.85f, 1f, 0.6f, 0f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 0.2f, 1f)
                }
            );
            colorSchemes.Add("Kalt und Warm", schemeJw2);

            // Built like the previous scheme, but the middle point at 0.5 is (0.25, 0.25, 0.25).
            // It is flanked by points at 0.45 and 0.55, so that middle span is only 0.1 wide.
            FadeColorSource schemeJw3 = new FadeColorSource(1024);
            schemeJw3.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 1f, 0.5f, 1f),
                    new ColorBasePoint(0.25f, 0f, 0.63f, 0.63f, 1f),
                    new ColorBasePoint(0.45f, 0f, 0f, 0.5f, 1f),
                    new ColorBasePoint(0.5f, 0.25f, 0.25f, 0.25f, 1f),
                    new ColorBasePoint(0.55f, 0.5f, 0f, 0f, 1f),
                    new ColorBasePoint(0.75f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 0.5f, 1f)
                }
            );
            colorSchemes.Add("Kalt und Warm 2", schemeJw3);

            // Four points at thirds of the range. The first point starts at 0.1 rather than 0 in
            // its second value.
            FadeColorSource schemeOk1 = new FadeColorSource(1024);
            schemeOk1.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0.1f, 0f, 0.0f, 1f),
                    new ColorBasePoint(0.3333f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(0.6666f, 1f, 1f, 0f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
                }
            );
            colorSchemes.Add("Glühen", schemeOk1);

            // Five points spaced evenly, 0.25 apart.
            FadeColorSource schemeFk1 = new FadeColorSource(1024);
            schemeFk1.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0.25f, 1f),
                    new ColorBasePoint(0.25f, 0f, 0f, 1f, 1f),
                    new ColorBasePoint(0.5f, 0f, 1f, 1f, 1f),
                    new ColorBasePoint(0.75f, 0.5f, 1f, 0.5f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
                }
            );
            colorSchemes.Add("Eis", schemeFk1);

            // Five points at uneven positions (0, 0.36, 0.58, 0.81, 1), ending at all ones.
            FadeColorSource schemeFk2 = new FadeColorSource(1024);
            schemeFk2.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0.0f, 1f),
                    new ColorBasePoint(0.36f, 0.65f, 0.37f, 0f, 1f),
                    new ColorBasePoint(0.58f, 0.93f, 0.71f, 0.06f, 1f),
                    new ColorBasePoint(0.81f, 1f, 1f, 0.4f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f)
                }
            );
            colorSchemes.Add("Gold", schemeFk2);

            // Seven flat bands. The first runs from 0 to 0.1499 and the last from 0.85 to 1, about
            // 0.15 wide each. The five middle bands are each 0.14 wide, for example 0.29 to 0.4299
            // held at (1, 0, 1).
            FadeColorSource schemeDv1 = new FadeColorSource(1024);
            schemeDv1.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 1f, 1f),
                    new ColorBasePoint(0.1499f, 0f, 0f, 1f, 1f),
                    new ColorBasePoint(0.15f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(0.2899f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(0.29f, 1f, 0f, 1f, 1f),
                    new ColorBasePoint(0.4299f, 1f, 0f, 1f, 1f),
                    new ColorBasePoint(0.43f, 0f, 1f, 0f, 1f),
                    new ColorBasePoint(0.5699f, 0f, 1f, 0f, 1f),
                    new ColorBasePoint(0.57f, 0f, 1f, 1f, 1f),
                    new ColorBasePoint(0.7099f, 0f, 1f, 1f, 1f),
                    new ColorBasePoint(0.71f, 1f, 1f, 0f, 1f),
                    new ColorBasePoint(0.8499f, 1f, 1f, 0f, 1f),
                    new ColorBasePoint(0.85f, 1f, 1f, 1f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f),
                }
            );
            // The array initialiser above ends with a trailing comma. C# accepts this, and it adds
            // no extra point.
            colorSchemes.Add("Farbstreifen", schemeDv1);

            // Eight points with no paired positions, so no band is held flat. Spacing is roughly
            // 0.14 to 0.15 between neighbours.
            FadeColorSource schemeDv2 = new FadeColorSource(1024);
            schemeDv2.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.14f, 1f, 0f, 1f, 1f),
                    new ColorBasePoint(0.29f, 0f, 0f, 1f, 1f),
                    new ColorBasePoint(0.43f, 0f, 1f, 1f, 1f),
                    new ColorBasePoint(0.57f, 0f, 1f, 0f, 1f),
                    new ColorBasePoint(0.71f, 1f, 1f, 0f, 1f),
                    new ColorBasePoint(0.86f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f),
                }
            );
            colorSchemes.Add("Regenbogen 1", schemeDv2);

            // Seven points spaced about one sixth apart (0, 0.1666, 0.3333, 0.5, 0.6666, 0.8333,
            // 1).
            FadeColorSource schemeDv3 = new FadeColorSource(1024);
            schemeDv3.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 1f, 1f),
                    new ColorBasePoint(0.1666f, 0f, 1f, 1f, 1f),
                    new ColorBasePoint(0.3333f, 0f, 1f, 0f, 1f),
                    new ColorBasePoint(0.5f, 1f, 1f, 0f, 1f),
                    new ColorBasePoint(0.6666f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(0.8333f, 1f, 0f, 1f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f),
                }
            );
            colorSchemes.Add("Regenbogen 2", schemeDv3);

            // Eight points at uneven positions. The same first two points, at 0 and 0.17, are
            // repeated in the next scheme.
            FadeColorSource schemeDv4 = new FadeColorSource(1024);
            schemeDv4.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.17f, 0f, 0f, 0.83f, 1f),
                    new ColorBasePoint(0.35f, 0f, 0.63f, 0.63f, 1f),
                    new ColorBasePoint(0.47f, 0f, 0.90f, 0f, 1f),
                    new ColorBasePoint(0.6f, 1f, 1f, 0f, 1f),
                    new ColorBasePoint(0.79f, 1f, 0.44f, 0.44f, 1f),
                    new ColorBasePoint(0.91f, 1f, 0.53f, 1f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f),
                }
            );
            colorSchemes.Add("Regenbogen 3", schemeDv4);

            // Shares its first two points and last point with the previous scheme but has seven
            // points instead of eight. The middle positions are moved, for example 0.32 instead of
            // 0.35.
            FadeColorSource schemeDv5 = new FadeColorSource(1024);
            schemeDv5.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.17f, 0f, 0f, 0.83f, 1f),
                    new ColorBasePoint(0.32f, 0f, 0.63f, 0.63f, 1f),
                    new ColorBasePoint(0.45f, 0f, 0.91f, 0f, 1f),
                    new ColorBasePoint(0.6f, 1f, 1f, 0f, 1f),
                    new ColorBasePoint(0.84f, 1f, 0.38f, 0.26f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f),
                }
            );
            colorSchemes.Add("Regenbogen 4", schemeDv5);

            // Six points; the blank line inside the array adds nothing.
            FadeColorSource schemeBi1 = new FadeColorSource(1024);
            schemeBi1.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0f, 0f, 1f),
                    new ColorBasePoint(0.14f, 0f, 0f, 0.67f, 1f),
                    new ColorBasePoint(0.32f, 0.59f, 0f, 0.59f, 1f),
                    new ColorBasePoint(0.57f, 1f, 0f, 0f, 1f),
                    new ColorBasePoint(0.83f, 1f, 1f, 0f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f),
                    
                }
            );
            colorSchemes.Add("Temperatur 1", schemeBi1);

            // Six points. Unlike most schemes here, this one starts at (0, 0.16, 0.48) rather than
            // all zeros.
            FadeColorSource schemeBi2 = new FadeColorSource(1024);
            schemeBi2.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0.16f, 0.48f, 1f),
                    new ColorBasePoint(0.23f, 0.44f, 0.25f, 1f, 1f),
                    new ColorBasePoint(0.53f, 1f, 0.6f, 0.8f, 1f),
                    new ColorBasePoint(0.66f, 1f, 0.7f, 0.51f, 1f),
                    new ColorBasePoint(0.87f, 1f, 1f, 0.7f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f),
                }
            );
            colorSchemes.Add("Temperatur 2", schemeBi2);

            // Five points; this is the last entry added, after which the registry holds twenty
            // schemes.
            FadeColorSource schemeBi3 = new FadeColorSource(1024);
            schemeBi3.SetBasePoints(
                new ColorBasePoint[] { 
                    new ColorBasePoint(0f, 0f, 0.14f, 0.32f, 1f),
                    new ColorBasePoint(0.29f, 0f, 0.45f, 0.5f, 1f),
                    new ColorBasePoint(0.64f, 0.65f, 0.87f, 0.14f, 1f),
                    new ColorBasePoint(0.86f, 1f, 0.9f, 0.17f, 1f),
                    new ColorBasePoint(1f, 1f, 1f, 1f, 1f),
                }
            );
            colorSchemes.Add("Temperatur 3", schemeBi3);
        }

        /// <summary>
        /// Looks the name up with the dictionary indexer. An unknown name throws
        /// KeyNotFoundException and a null name throws ArgumentNullException, with no fallback
        /// scheme. The returned object is the shared instance, not a copy.
        /// </summary>
        public static IColorSource GetScheme(String name)
        {
            return colorSchemes[name];
        }

        /// <summary>
        /// Returns the backing dictionary itself, typed as IDictionary rather than wrapped. Any Add
        /// or Remove through it changes what GetScheme finds for every other caller.
        /// </summary>
        public static IDictionary<String, IColorSource> Schemes
        {
            get { return colorSchemes; }
        }

    }

}
