/*
 * Parses "assembly;path" references and resolves them to resources embedded in loaded assemblies,
 * for use from XAML and code. PackUri splits the string, finds its assembly lazily through
 * ResourceService, and turns the path into a dotted manifest resource name; ResourceService then
 * opens the resource stream. PackUriExtension hands a PackUri to XAML, while
 * PackImageSourceExtension builds an ImageSource from the same syntax and falls back to the entry
 * assembly. CustomLayout is a separate layout that places visible children in one row.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Renriro
{
    public class PackUri
    {
        /// <summary>
        /// Filled by the Assembly constructor or on the first GetAssembly call; a failed lookup
        /// leaves it null, so the next call searches again.
        /// </summary>
        Assembly _resolvedAssembly;

        /// <summary>
        /// Creates a new PackUri object from the given string.
        /// </summary>
        /// <param name="fullPackUri">Full pack URI.</param>
        public static PackUri FromString(string fullPackUri)
        {
            if (string.IsNullOrWhiteSpace(fullPackUri))
            {
                return null;
            }

            // Only the first semicolon splits: "Asm;Images/logo.png" gives assembly "Asm" and path
            // "Images/logo.png". Without a semicolon the index is -1, so the assembly name is
            // empty and Substring(0) keeps the whole string as the path.
            var semiColonPos = fullPackUri.IndexOf(';');
            var assemblyName = semiColonPos < 0 ? "" : fullPackUri.Substring(0, semiColonPos);

            var resPath = fullPackUri.Substring(semiColonPos + 1);
            return new PackUri(assemblyName, resPath);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Renriro.PackUri"/> class.
        /// </summary>
        /// <param name="assemblyName">Assembly name.</param>
        /// <param name="resourcePath">Resource path.</param>
        public PackUri(string assemblyName, string resourcePath)
        {
            _resolvedAssembly = null;

            AssemblyName = assemblyName;
            ResourcePath = resourcePath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Renriro.PackUri"/> class.
        /// Used for platform-specific resources.
        /// </summary>
        /// <param name="assembly">The platform-specific assembly.</param>
        /// <param name="resourcePath">Resource path.</param>
        public PackUri(Assembly assembly, string resourcePath)
        {
            _resolvedAssembly = assembly;

            // Stores the simple name, the same form ResolveAssembly compares against.
            AssemblyName = assembly.GetName().Name;
            ResourcePath = resourcePath;
        }

        internal Assembly GetAssembly()
        {
            if (_resolvedAssembly == null)
            {
                _resolvedAssembly = ResourceService.ResolveAssembly(AssemblyName);
            }
            return _resolvedAssembly;
        }

        internal string GetEmbeddedResourceName()
        {
            if (string.IsNullOrWhiteSpace(ResourcePath))
            {
                return null;
            }
            // Both separator kinds become dots: "Images\icons/logo.png" becomes
            // "Images.icons.logo.png".
            return ResourcePath.Replace('\\', '.').Replace('/', '.');
        }

        /// <summary>
        /// Gets the name of the assembly.
        /// </summary>
        public string AssemblyName { get; private set; }

        /// <summary>
        /// Gets the resource path.
        /// </summary>
        public string ResourcePath { get; private set; }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // Writes the form FromString reads, so a reference whose assembly name has no
            // semicolon parses back to the same two parts.
            return string.Format("{0};{1}", AssemblyName, ResourcePath);
        }
    }

    [ContentProperty("Source")]
    public class PackUriExtension : IMarkupExtension
    {
        public string Source { get; set; }

        /// <summary>
        /// Returns a PackUri object, not a stream; a blank Source yields null.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrWhiteSpace(Source))
            {
                return null;
            }
            return PackUri.FromString(Source);
        }
    }

    public static class ResourceService
    {
        internal static Assembly ResolveAssembly(string assemblyName)
        {
            // Reaches AppDomain.CurrentDomain.GetAssemblies through reflection, finding the
            // AppDomain type in the assembly that defines string.
            var appDomainType = typeof(string).GetTypeInfo().Assembly.GetType("System.AppDomain");
            var currentDomainGetter = appDomainType.GetRuntimeProperty("CurrentDomain").GetMethod;
            var currentDomain = currentDomainGetter.Invoke(null, new object[] { });

            var getAssembliesMethod = currentDomain.GetType().GetRuntimeMethod("GetAssemblies", new Type[] { });
            var assemblies = getAssembliesMethod.Invoke(currentDomain, new object[] { }) as Assembly[];
            // Matches the simple name exactly against assemblies already loaded into the domain;
            // the first match wins and no match gives null.
            return assemblies.Where(a => a.GetName().Name == assemblyName).FirstOrDefault();
        }

        /// <summary>
        /// Gets the resource for the specified assembly and name.
        /// </summary>
        /// <returns>The resource.</returns>
        /// <param name="assembly">Assembly.</param>
        /// <param name="resourceName">Resource name.</param>
        public static System.IO.Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            if (assembly == null || string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }
            // GetManifestResourceStream returns null when the assembly has no resource of that
            // exact name.
            return assembly.GetManifestResourceStream(resourceName);
        }

        /// <summary>
        /// Gets the resource for the specified assembly and name.
        /// </summary>
        /// <returns>The resource.</returns>
        /// <param name="assemblyName">Assembly name.</param>
        /// <param name="resourceName">Resource name.</param>
        public static System.IO.Stream GetResourceStream(string assemblyName, string resourceName)
        {
            var assembly = ResolveAssembly(assemblyName);
            if (assembly == null || string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }
            return assembly.GetManifestResourceStream(resourceName);
        }

        /// <summary>
        /// Gets the resource stream for the specified PackUri.
        /// </summary>
        /// <returns>The resource stream or null.</returns>
        /// <param name="resourceUri">Resource URI.</param>
        public static System.IO.Stream GetResourceStream(PackUri resourceUri)
        {
            // The assembly is resolved first, so a missing assembly returns null before the name
            // is built; a null resourceUri also gives null.
            var assembly = resourceUri?.GetAssembly();
            if (assembly == null)
            {
                return null;
            }
            var resourceName = resourceUri.GetEmbeddedResourceName();
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }
            return assembly.GetManifestResourceStream(resourceName);
        }
    }

    public class CustomLayout : Layout<View>
    {
        /// <summary>
        /// Places visible children left to right, each at its requested width and the full height:
        /// widths 40 and 60 starting at x 0 land at x 0 and 40. Hidden children are skipped and
        /// take no space.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                View child = Children[i];
                if (!child.IsVisible)
                    continue;

                // An infinite width lets each child report its natural width rather than a share
                // of the row.
                SizeRequest request = child.Measure(Double.PositiveInfinity, height);
                double childWidth = request.Request.Width;
                LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, childWidth, height));
                x += childWidth;
            }
        }

        /// <summary>
        /// The requested width sums the children's requested widths and the minimum width sums
        /// their minimum widths: requests of 40 and 60 with minimums of 30 and 50 give 100 and 80.
        /// Both height values hold the largest minimum height among the visible children.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            double minHeight = 0, height = 0, width = 0, minWidth = 0;

            for (int i = 0; i < Children.Count; i++)
            {
                View child = Children[i];
                if (!child.IsVisible)
                    continue;

                SizeRequest request = child.Measure(Double.PositiveInfinity, heightConstraint);
                minHeight = Math.Max(minHeight, request.Minimum.Height);
                height = Math.Max(height, request.Minimum.Height);
                width += request.Request.Width;
                minWidth += request.Minimum.Width;
            }

            return new SizeRequest(new Size(width, minHeight), new Size(minWidth, height));
        }
    }

    [ContentProperty("Source")]
    public class PackImageSourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrWhiteSpace(Source))
            {
                return null;
            }
            // Source is not blank here, so FromString returns a PackUri with a non-null path.
            var packUri = PackUri.FromString(Source);
            // Folder separators become dots, as in GetEmbeddedResourceName.
            var normalizedPath = packUri.ResourcePath.Replace('\\', '.').Replace('/', '.');
            var asm = packUri.GetAssembly();
            if (asm != null)
            {
                return ImageSource.FromResource(normalizedPath, asm);
            }
            else
            {
                // Calls Assembly.GetEntryAssembly through reflection; when it returns null the
                // resource is requested without naming an assembly.
                var entryAssemblyMethod = typeof(System.Reflection.Assembly).GetTypeInfo().GetDeclaredMethod("GetEntryAssembly");
                asm = (Assembly)entryAssemblyMethod.Invoke(null, new object[0]);

                if (asm == null)
                {
                    return ImageSource.FromResource(normalizedPath);
                }
                else
                {
                    return ImageSource.FromResource(normalizedPath, asm);
                }
            }
        }
    }
}
