// Stand-in for DirectShowLib (not the library's code): COM declarations written from the Windows SDK's DirectShow
// interfaces (strmif.h, uuids.h) for the filter mapper, the property bag and the media type guids.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public enum Merit
    {
        DoNotUse = 0x200000,
        Unlikely = 0x400000,
        Normal = 0x600000,
        Preferred = 0x800000
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid Mpeg2Video = new Guid("e06d8026-db46-11cf-b4d1-00805f6cbbea");
    }

    public static class DsError
    {
        /// <summary>
        /// Unlike DirectShowLib, this stub does not look up an error text from DirectShow before
        /// throwing. It always hands a failing HRESULT to Marshal.ThrowExceptionForHR, so exception
        /// messages are the framework's generic ones.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public class RegPinMedium
    {
        public Guid clsMedium;
        public int dw1;
        public int dw2;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class DsGuid
    {
        public Guid guid;
    }

    [ComImport, Guid("b79bb0b0-33c1-11d1-abe1-00a0c905f375"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterMapper2
    {
        [PreserveSig] int CreateCategory([In] ref Guid clsidCategory, [In] int dwCategoryMerit, [In, MarshalAs(UnmanagedType.LPWStr)] string description);
        [PreserveSig] int UnregisterFilter([In] ref Guid pclsidCategory, [In, MarshalAs(UnmanagedType.LPWStr)] string szInstance, [In] ref Guid filter);
        [PreserveSig] int RegisterFilter([In] ref Guid clsidFilter, [In, MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr ppMoniker, IntPtr pclsidCategory, IntPtr szInstance, IntPtr prf2);

        [PreserveSig]
        int EnumMatchingFilters(
            out IEnumMoniker ppEnum,
            [In] int dwFlags,
            [In, MarshalAs(UnmanagedType.Bool)] bool bExactMatch,
            [In] Merit dwMerit,
            [In, MarshalAs(UnmanagedType.Bool)] bool bInputNeeded,
            [In] int cInputTypes,
            [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pInputTypes,
            [In] RegPinMedium pMedIn,
            [In] DsGuid pPinCategoryIn,
            [In, MarshalAs(UnmanagedType.Bool)] bool bRender,
            [In, MarshalAs(UnmanagedType.Bool)] bool bOutputNeeded,
            [In] int cOutputTypes,
            [In, MarshalAs(UnmanagedType.LPArray)] Guid[] pOutputTypes,
            [In] RegPinMedium pMedOut,
            [In] DsGuid pPinCategoryOut);
    }

    [ComImport, Guid("cda42200-bd88-11d0-bd4e-00a0c911ce86")]
    public class FilterMapper2
    {
    }

    [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyBag
    {
        [PreserveSig]
        int Read([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [Out, MarshalAs(UnmanagedType.Struct)] out object pVar, [In] IErrorLog pErrorLog);

        [PreserveSig]
        int Write([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In, MarshalAs(UnmanagedType.Struct)] ref object pVar);
    }

    [ComImport, Guid("3127CA40-446E-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IErrorLog
    {
        [PreserveSig]
        int AddError([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In] ref System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo);
    }
}
