/*
 * Remote method that builds a personalised Windows program for the calling user and offers it as a
 * download. GetApp turns the uploaded PNG into a 64-pixel-wide icon and packs the session's login
 * and password into a hex string. It fills AppCompiler's source placeholders with the server
 * address, query options, window title, icon and that string, then compiles. The result is written
 * to a temp file that is served through a download ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;
using System.IO;
using System.Drawing;


using ExtDirectStack;
using ExtDirectStack.Attributes;
using ExtDirectStack.Invoker;

using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Repository;

using VALTABEX.Project.Extensions.Portal._00_Core;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._999_AppCenter.ClassExtensions;

namespace VALTABEX.Project.Extensions.Portal._999_AppCenter.Logic
{
    internal class AppCenterLogic
    {
        private IBCONProject _HostingProject;
        public AppCenterLogic(IBCONProject hostingProject)
        {
            this._HostingProject = hostingProject;
        }

        [ExportMethod("AppCenter")]
        public object GetApp(
            string baseUrl, 
            string module, 
            string additionalParameters, 
            string base64Img, 
            bool contentOnly, 
            MetaInformation metaInfos)
        {
            ExtDirectResult result = new ExtDirectResult();

            // For example, additionalParameters "a=1" with contentOnly true gives
            // "&a=1&contentOnly=true". Empty parameters with contentOnly false give "".
            string opts = String.IsNullOrEmpty(additionalParameters) ? ""
                : "&" + additionalParameters;

            if (contentOnly)
                opts += "&contentOnly=true";

            byte[] pngBytes = Convert.FromBase64String(base64Img);
            Icon icon = null;
            using (MemoryStream pngStream = new MemoryStream(pngBytes, 0, pngBytes.Length))
            {
                using (MemoryStream outIconStream = new MemoryStream())
                {
                    pngStream.Write(pngBytes, 0, pngBytes.Length);
                    pngStream.Position = 0;
                    // The icon is 64 pixels wide and its height follows the aspect ratio. The icon
                    // stream is rewound before Icon reads it.
                    PngIconConverter.Convert(pngStream, outIconStream, 64, true);
                    outIconStream.Position = 0;

                    icon = new Icon(outIconStream);
                }
            }
            // Login and password are joined by a zero byte and encoded with the system default
            // code page.
            byte[] credentials = System.Text.Encoding.Default.GetBytes(
                metaInfos.Session.GetOperator().Login + "\0" + metaInfos.Session.GetCurrentPwd());
            byte[] randBytes = Guid.NewGuid().ToByteArray();

            // Byte i is XORed with byte i % 16 of a fresh GUID, and the 16 GUID bytes are placed
            // before the result. For a 10-byte input, the hex string has (16 + 10) * 2 = 52
            // characters.
            for(int i = 0; i < credentials.Length; i++)
            {
                byte key = randBytes[i % 16];
                credentials[i] ^= key;
            }

            byte[] obfuscatedCredentials = new byte[randBytes.Length + credentials.Length];
            randBytes.CopyTo(obfuscatedCredentials, 0);
            credentials.CopyTo(obfuscatedCredentials, randBytes.Length);
            String hexCred = obfuscatedCredentials.ToHexString();

            using (var ms = new AppCompiler(module, icon)
            {
                ReplacementMap =
                                {
                                    { "{SERVER_ENDPOINT}", baseUrl},
                                    { "{ADDITIONAL_PARAMETERS}", opts},
                                    { "{WINDOW_TITLE}", module},
                                    { "{ICON_BASE64}", base64Img},
                                    { "{CREDENTIALS}", hexCred }
                                }
            }.Compile())
            {
                // success is set only here. An empty compile result is returned without a download
                // ticket.
                if (ms != null && ms.Length > 0)
                {
                    String tempFileName = Path.GetTempFileName();
                    using (FileStream fs = System.IO.File.OpenWrite(tempFileName))
                    {
                        ms.CopyTo(fs);
                        fs.Flush();
                    }
                    result.result = metaInfos.Session.CreateFileSystemDownloadTicket(tempFileName, true, "application/octet-stream", module + ".exe", true);
                    result.success = true;
                }

                return result;
            }

        }
    }
}
