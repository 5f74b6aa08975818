/*
 * Loads a native designer package once at design time and makes sure types' static constructors
 * have run. ModuleInitializer searches every non-generic type in this assembly for a method named
 * ____ForceInit____ and calls it. LocalEditorsAccess's static constructor first forces two other
 * LocalEditorsAccess classes to initialize, then loads the package. Each designer and editor class
 * calls GetDesigner when it is constructed, so the package is loaded before it is used.
 */
using System;
using System.Drawing.Design;

using System.Reflection;


namespace Ixvotix.Design.PlotLab
{
    public static class ModuleInitializer
    {
        public static void Run()
        {
            Assembly LAssembly = Assembly.GetExecutingAssembly();
            try
            {
                Type[] LTypesArray = LAssembly.GetTypes();

                foreach( Type LType in LTypesArray )
                {
                    // Any type whose lookup or call throws is skipped and the loop goes on; if
                    // GetTypes itself throws, the whole run ends quietly.
                    try
                    {
                        if( !LType.IsGenericType )
                        {
                            MethodInfo ForceInitMethod = LType.GetMethod( "____ForceInit____" );

                            if( ForceInitMethod != null )
                                ForceInitMethod.Invoke( null, null );
                        }
                    }
                    catch
                    {
                    }
				}
            }
            catch
            {
            }
        }
	}

    public class LocalEditorsAccess
    {
    	/// <summary>
    	/// Zero means the package has not been loaded yet.
    	/// </summary>
    	static IntPtr _LibraryHandle = IntPtr.Zero;

        static LocalEditorsAccess()
        {
            // Calling these empty methods makes sure those classes' static constructors run before
            // this package loads.
            Ixvotix.Design.BasicLab.LocalEditorsAccess.____ForceInit____();
            Ixvotix.Design.PlotLabBasic.LocalEditorsAccess.____ForceInit____();

            GetDesigner();

        }

        /// <summary>
        /// The body is empty; calling it only makes sure the static constructor has run.
        /// </summary>
        public static void ____ForceInit____()
        {
        }

        public static void GetDesigner()
        {
            // Later calls from the designer constructors reuse the handle from the first load.
            if( _LibraryHandle == IntPtr.Zero )
            {
                Assembly LAssembly = Assembly.GetExecutingAssembly();
                _LibraryHandle = Vcl.Imports.VCL_LoadLibrary( LAssembly, "PlotLabDsnVSD18.bpl" );
			}
		}
    }

    public class LocalControlDesigner : Vcl.VclControlDesigner
    {
    	public LocalControlDesigner(): base()
    	{
    		LocalEditorsAccess.GetDesigner();
		}
    }

    public class LocalHostControlDesigner : Vcl.VclHostControlDesigner
    {
    	public LocalHostControlDesigner(): base()
    	{
    		LocalEditorsAccess.GetDesigner();
		}
    }

    public class LocalComponentDesigner : Vcl.VclComponentDesigner
    {
    	public LocalComponentDesigner(): base()
    	{
    		LocalEditorsAccess.GetDesigner();
		}
    }

    public class LocalPropertyEditor : Vcl.VclPropertyEditor
    {
    	public LocalPropertyEditor(): base()
    	{
    		LocalEditorsAccess.GetDesigner();
		}
    }

}

namespace Ixvotix.PlotLab
{
    /// <summary>
    /// Binds the collection type to its item type for the base editor.
    /// </summary>
    public class MultiWaterfallChannelsCollectionEditor : Vcl.VCLCustomCollectionEditor<  MultiWaterfallChannels, MultiWaterfallChannel >
    {
        public MultiWaterfallChannelsCollectionEditor( Type type ) : base ( type ) {}
    }

    public class MultiWaterfallCursorsCollectionEditor : Vcl.VCLCustomCollectionEditor<  MultiWaterfallCursors, MultiWaterfallCursor >
    {
        public MultiWaterfallCursorsCollectionEditor( Type type ) : base ( type ) {}
    }

}
