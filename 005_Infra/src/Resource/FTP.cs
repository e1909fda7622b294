/*
 * Wraps FtpWebRequest calls against an FTP server, using one username and password for every
 * request. Callers can list a folder, create one, delete a folder tree recursively, upload a
 * single file, or mirror a local folder tree to the server. The recursive methods call themselves
 * once per subfolder and reuse CreateDirectory and the private UploadFile. Every request is built
 * fresh, so an instance keeps no connection state beyond the credentials and a buffer size. A 550
 * reply is treated as success by CreateDirectory and RemoveDirectory, and Upload rethrows any
 * failure as a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Infra.Resource
{
    public class FTP
    {
        private string _usuario;
        private string _senha;
        /// <summary>
        /// Chunk size used only by the second pass in Upload.
        /// </summary>
        private int _bufferSize = 2048;

        public FTP(string usuario, string senha)
        {
            this._usuario = usuario;
            this._senha = senha;
        }
        /// <summary>
        /// Returns the entry names from an NLST listing of url, split on CRLF with empty entries
        /// dropped, so a trailing newline adds no blank item.
        /// </summary>
        public List<string> ListDirectory(string url)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = new NetworkCredential(this._usuario, this._senha);

            FtpWebResponse response = (FtpWebResponse)request.GetResponse();
            StreamReader streamReader = new StreamReader(response.GetResponseStream());
            string msg = streamReader.ReadToEnd();
            streamReader.Close();
            response.Close();
            return msg.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        /// <summary>
        /// Creates the folder at url and returns true. A 550 reply (ActionNotTakenFileUnavailable)
        /// also returns true and any other WebException returns false; other exception types
        /// propagate.
        /// </summary>
        public bool CreateDirectory(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                request.Credentials = new NetworkCredential(this._usuario, this._senha);

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream ftpStream = response.GetResponseStream();

                ftpStream.Close();
                response.Close();
                return true;
            }
            catch (WebException webEx)
            {
                FtpWebResponse response = (FtpWebResponse)webEx.Response;
                if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    response.Close();
                    return true;
                }
                else
                {
                    response.Close();
                    return false;
                }
            }
        }
        /// <summary>
        /// Deletes the folder at url and everything below it, depth first: it reads a detailed
        /// listing, deletes each file, recurses into each subfolder, then removes the folder
        /// itself. url must end with '/', because entry names are appended to it directly.
        /// </summary>
        public void RemoveDirectory(string url)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.UseBinary = true;
                request.UsePassive = true;
                request.KeepAlive = false;
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.Credentials = new NetworkCredential(this._usuario, this._senha);

                var lines = new List<string>();
                using (var listResponse = (FtpWebResponse)request.GetResponse())
                using (Stream listStream = listResponse.GetResponseStream())
                using (var listReader = new StreamReader(listStream))
                {
                    while (!listReader.EndOfStream)
                    {
                        lines.Add(listReader.ReadLine());
                    }
                }
                foreach (string line in lines)
                {
                    // Splits a Unix-style listing line into at most nine fields, so the ninth
                    // keeps any spaces in the name. For example, "drwxr-xr-x 2 u g 4096 Jan 1
                    // 10:00 my dir" gives permissions "drwxr-xr-x" and name "my dir". A line with
                    // fewer than nine fields throws IndexOutOfRangeException.
                    string[] tokens = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                    string name = tokens[8];
                    string permissions = tokens[0];

                    // The . and .. entries are skipped, because recursing into them would revisit
                    // the same folder or its parent.
                    if (!name.Equals(".") && !name.Equals(".."))
                    {
                        string fileUrl = url + name;
                        // A leading 'd' in the permission field marks a subfolder; its URL gets a
                        // trailing '/' so the recursive call meets this method's own precondition.
                        if (permissions[0] == 'd')
                        {
                            RemoveDirectory(string.Concat(fileUrl, "/"));
                        }
                        else
                        {
                            FtpWebRequest deleteRequest = (FtpWebRequest)WebRequest.Create(fileUrl);
                            deleteRequest.UseBinary = true;
                            deleteRequest.UsePassive = true;
                            deleteRequest.KeepAlive = false;
                            deleteRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                            deleteRequest.Credentials = new NetworkCredential(this._usuario, this._senha);
                            deleteRequest.GetResponse();
                        }
                    }
                }
                // The folder itself is removed last, after all its files and subfolders have been
                // deleted above.
                FtpWebRequest removeRequest = (FtpWebRequest)WebRequest.Create(url);
                removeRequest.UseBinary = true;
                removeRequest.UsePassive = true;
                removeRequest.KeepAlive = false;
                removeRequest.Method = WebRequestMethods.Ftp.RemoveDirectory;
                removeRequest.Credentials = new NetworkCredential(this._usuario, this._senha);
                removeRequest.GetResponse();
            }
            catch (WebException webEx)
            {
                // 550: the folder is missing (first publication), so there is nothing to remove.
                if (((FtpWebResponse)webEx.Response).StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable)
                    throw;
            }
        }
        /// <summary>
        /// Sends localFile to url twice: first in 10240-byte chunks with progress printed to the
        /// console, then in _bufferSize chunks. A failure in either pass is rethrown as a plain
        /// Exception whose message comes from InnerException.Exception, so the original exception
        /// type and stack are not kept.
        /// </summary>
        public void Upload(string url, string localFile)
        {
            try
            {
                #region Update.proj
                FtpWebRequest ftpClient = (FtpWebRequest)FtpWebRequest.Create(url);
                ftpClient.Credentials = new System.Net.NetworkCredential(this._usuario, this._senha);
                ftpClient.Method = WebRequestMethods.Ftp.UploadFile;

                using (Stream fileStream = File.OpenRead(localFile))
                using (Stream ftpStream = ftpClient.GetRequestStream())
                {
                    byte[] buffer = new byte[10240];
                    int read;
                    while ((read = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ftpStream.Write(buffer, 0, read);
                        // fileStream.Position is the running total, so each printed line shows the
                        // bytes sent so far, not the size of the chunk.
                        Console.WriteLine("Uploaded {0} bytes", fileStream.Position);
                    }
                }
                #endregion

                #region Update.rar
                ftpClient = (FtpWebRequest)FtpWebRequest.Create(url);
                ftpClient.Credentials = new System.Net.NetworkCredential(this._usuario, this._senha);
                ftpClient.Method = WebRequestMethods.Ftp.UploadFile;
                var requestStream = ftpClient.GetRequestStream();
                var file = new FileStream(localFile, FileMode.Open, FileAccess.Read);
                var buffer2 = new byte[this._bufferSize];
                int bytesRead = file.Read(buffer2, 0, this._bufferSize);
                // Write errors in this pass are only printed; the file and request streams are
                // still closed below and the method returns normally.
                try
                {
                    while (bytesRead != 0)
                    {
                        requestStream.Write(buffer2, 0, bytesRead);
                        bytesRead = file.Read(buffer2, 0, this._bufferSize);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                file.Close();
                requestStream.Close();
                ftpClient = null;
                #endregion Update.rar
            }
            catch (Exception ex)
            {
                throw new Exception(InnerException.Exception(ex));
            }

        }

        /// <summary>
        /// Upload de Arquivo para FTP
        /// </summary>
        /// <param name="url">Host da Conexão</param>
        /// <param name="uploadpath">Caminho de upload</param>
        /// <param name="path">Caminho do Arquivo (Local)</param>
        private void UploadFile(string url, string uploadpath, string path)
        {
            try
            {
                Uri uri = new Uri(string.Format("{0}/{1}/{2}", url, uploadpath, Path.GetFileName(path)));
                var reqFTP = (FtpWebRequest)WebRequest.Create(uri);
                reqFTP.Credentials = new NetworkCredential(this._usuario, this._senha);
                reqFTP.EnableSsl = false;
                // Passive mode and binary transfer without TLS, so the file's bytes are sent
                // unchanged.
                reqFTP.UsePassive = true;
                reqFTP.UseBinary = true;
                reqFTP.Method = WebRequestMethods.Ftp.UploadFile;

                using (var fileStream = File.OpenRead(path))
                using (var requestStream = reqFTP.GetRequestStream())
                    fileStream.CopyTo(requestStream);
            }
            catch (Exception ex)
            {
                string str = ex.Message;
                // throw; rethrows the caught exception with its original stack trace.
                throw;
            }
        }
        /// <summary>
        /// Mirrors dirPath to url/uploadPath recursively. Files of the current folder are uploaded
        /// first; then each subfolder is created on the server and walked with uploadPath extended
        /// by its name. The top uploadPath folder itself is never created here and has to exist
        /// already.
        /// </summary>
        public void UploadDirectory(string url, string dirPath, string uploadPath)
        {
            string[] fileNames = Directory.GetFiles(dirPath, "*.*");
            string[] folders = Directory.GetDirectories(dirPath);
            foreach (string path in fileNames)
                UploadFile(url, uploadPath, path);
            foreach (string path in folders)
            {
                // A remote folder that already exists is fine here, because CreateDirectory treats
                // a 550 reply as success.
                CreateDirectory(url + "/" + uploadPath + "/" + Path.GetFileName(path));
                UploadDirectory(url, path, uploadPath + "/" + Path.GetFileName(path));
            }
        }
    }
}
