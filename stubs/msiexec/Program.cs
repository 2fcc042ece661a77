// Stands in for the Windows Installer host, which can't run here. Like the native custom-action
// host on Windows, it calls one custom action of ZaldaNor.dll through DTF's own CustomActionProxy,
// and answers the MSI calls that the action's Session sends over the remoting channel: those that
// Session.Log makes, whose messages it prints as the installer's log would.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Deployment.WindowsInstaller;

namespace Msiexec
{
    public static class Program
    {
        // RemoteMsiFunctionId values of the calls answered here.
        private const int MsiCloseHandle = 1;
        private const int MsiCreateRecord = 2;
        private const int MsiProcessMessage = 22;
        private const int MsiRecordGetFieldCount = 25;
        private const int MsiRecordSetString = 32;

        private const int VT_I4 = 3;

        // Request and response hold 4 fields; a field is its VARTYPE, then its value at IntPtr.Size.
        private static readonly int FieldSize = 2 * IntPtr.Size;
        private static readonly IntPtr Response = Marshal.AllocHGlobal(4 * FieldSize);

        // Open records by handle; a record's fields are 0 to its field count.
        private static readonly Dictionary<int, string[]> Records = new Dictionary<int, string[]>();
        private static int lastHandle;

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: msiexec <EntryPoint>");
                return 1;
            }

            Assembly dtf = typeof(Session).Assembly;
            ParameterExpression id = Expression.Parameter(dtf.GetType("Microsoft.Deployment.WindowsInstaller.RemoteMsiFunctionId", true));
            ParameterExpression request = Expression.Parameter(typeof(IntPtr));
            ParameterExpression response = Expression.Parameter(typeof(IntPtr).MakeByRefType());
            Delegate channel = Expression.Lambda(
                dtf.GetType("Microsoft.Deployment.WindowsInstaller.MsiRemoteInvoke", true),
                Expression.Call(typeof(Program).GetMethod("Answer", BindingFlags.NonPublic | BindingFlags.Static),
                                Expression.Convert(id, typeof(int)), request, response),
                id, request, response).Compile();

            MethodInfo invoke = dtf.GetType("Microsoft.Deployment.WindowsInstaller.CustomActionProxy", true)
                .GetMethod("InvokeCustomAction", new[] { typeof(int), typeof(string), typeof(IntPtr) });
            string entryPoint = "ZaldaNor!ZaldaNor.CustomActions." + args[0];
            Console.WriteLine(entryPoint);
            var result = (ActionResult)(int)invoke.Invoke(null, new object[] { 1, entryPoint, Marshal.GetFunctionPointerForDelegate(channel) });
            GC.KeepAlive(channel);
            Console.WriteLine(result);
            return result == ActionResult.Success ? 0 : 1;
        }

        private static void Answer(int function, IntPtr request, ref IntPtr response)
        {
            switch (function)
            {
                case MsiCreateRecord:
                    Records[++lastHandle] = new string[ReadInt(request, 0) + 1];
                    Reply(ref response, lastHandle);
                    break;
                case MsiRecordSetString:
                    Records[ReadInt(request, 0)][ReadInt(request, 1)] = Marshal.PtrToStringUni(Marshal.ReadIntPtr(request, 2 * FieldSize + IntPtr.Size));
                    Reply(ref response, 0);
                    break;
                case MsiRecordGetFieldCount:
                    Reply(ref response, Records[ReadInt(request, 0)].Length - 1);
                    break;
                case MsiProcessMessage:
                    Console.WriteLine(Records[ReadInt(request, 2)][0]);
                    Reply(ref response, 0);
                    break;
                case MsiCloseHandle:
                    Records.Remove(ReadInt(request, 0));
                    Reply(ref response, 0);
                    break;
            }
        }

        private static int ReadInt(IntPtr request, int field)
        {
            return Marshal.ReadInt32(request, field * FieldSize + IntPtr.Size);
        }

        private static void Reply(ref IntPtr response, int result)
        {
            Marshal.WriteInt32(Response, 0, VT_I4);
            Marshal.WriteInt32(Response, IntPtr.Size, result);
            response = Response;
        }
    }
}
