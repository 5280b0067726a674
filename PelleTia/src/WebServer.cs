/*
 * Runs a minimal HTTP server on the loopback address. The constructor picks the first free TCP
 * port from 9000–9009, starts a TcpListener there and hands accepting to a background thread. That
 * thread serves one connection at a time: it reads until the Content-Length body is complete, then
 * extracts the path and query (GET) or the path plus the body (POST). It passes that to
 * RoutesHelper.GetResponse and writes the JSON back with a 200 header and an open CORS header
 * before closing the socket. Every reply sent, errors included, uses status 200, and CloseServer
 * stops the listener, which ends the loop.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using ZaldaTo;
using System.Linq;

namespace PelleTia {
    public class WebServer
    {
        private TcpListener myListener;
        /// <summary>
        /// Stays 0 if all candidate ports are taken; a TcpListener bound to port 0 gets a port
        /// chosen by the operating system.
        /// </summary>
        private int port = 0;
        /// <summary>
        /// Candidate ports in order of preference, filled by the constructor.
        /// </summary>
        List<int> lisPort = new List<int>();

        public WebServer()
        {
            try
            {
                // Ten candidates, 9000 through 9009; the upper bound is exclusive.
                for (int i = 9000; i < 9010; i++)
                {
                    lisPort.Add(i);
                }
                // Must run before the listener is created, because it sets port.
                GetAvalaiblePort();
                myListener = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
                myListener.Start();

                // 启动线程
                Thread th = new Thread(StartListen);
                // A background thread does not keep the process alive once the foreground threads
                // have exited.
                th.IsBackground = true;
                th.Start();

            }
            catch (Exception e)
            {
                // If anything above fails, the exception is only logged; when it happens before
                // th.Start, no accept thread runs.
                Console.WriteLine("兼听端口时发生错误 :" + e.ToString());
            }
        }
        /// <summary>
        /// 关闭服务
        /// </summary>
        public void CloseServer()
        {
            try
            {
                // After Stop, the next AcceptSocket call in StartListen throws
                // InvalidOperationException, and that is how its loop exits.
                myListener.Stop();
            }
            catch (Exception e)
            {
                Console.WriteLine("关闭监听时发生错误 :" + e.ToString());
            }
        }

        /// <summary>
        /// 得到可用端口
        /// </summary>
        public void GetAvalaiblePort()
        {

            // The list of active listeners is a snapshot; if another process takes the chosen port
            // before Start, Start throws and the constructor's catch logs it.
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            List<int> usedPort = new List<int>();
            IPEndPoint[] ipEndPoints = properties.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                usedPort.Add(endPoint.Port);
            }
            // The first unused candidate in list order wins; for example, with 9000 and 9001
            // already listening, port becomes 9002.
            foreach (var item in lisPort)
            {
                if (!usedPort.Contains(item))
                {
                    port = item;
                    break;
                }
            }
        }


        /// <summary>
        /// 发送HTTP头
        /// </summary>
        /// <param name="sHttpVersion"></param>
        /// <param name="sMIMEHeader"></param>
        /// <param name="iTotBytes"></param>
        /// <param name="sStatusCode"></param>
        /// <param name="mySocket"></param>
        public void SendHeader(string sHttpVersion, string sMIMEHeader, int iTotBytes, string sStatusCode, ref Socket mySocket)
        {

            String sBuffer = "";
            // 如果Mime类型没有设置则为默认 text/html 
            if (sMIMEHeader.Length == 0)
            {
                sMIMEHeader = "text/html"; // 默认text/html
            }
            // Callers pass sStatusCode with a leading space, such as " 200 OK", which gives the
            // status line "HTTP/1.1 200 OK".
            sBuffer = sBuffer + sHttpVersion + sStatusCode + "\r\n";
            sBuffer += "Server:garvedexTech" + "\r\n";
            sBuffer += "Content-Type: " + sMIMEHeader + "\r\n";
            sBuffer += "Accept-Ranges: bytes\r\n";
            // Allows any origin, so script on a page from any site can read the reply.
            sBuffer += "Access-Control-Allow-Origin: *\r\n";
            // iTotBytes must be the byte length of the encoded body sent afterwards, not its
            // character count; the blank line ends the header block.
            sBuffer += "Content-Length: " + iTotBytes + "\r\n\r\n";
            Byte[] bSendData = Encoding.ASCII.GetBytes(sBuffer);
            // The header goes out in its own Send, before the caller sends the body.
            SendToBrowser(bSendData, ref mySocket);
        }
        /// <summary>
        /// 发送给请求者
        /// </summary>
        /// <param name="sData"></param>
        /// <param name="mySocket"></param>
        public void SendToBrowser(String sData, ref Socket mySocket)
        {
            // Non-ASCII characters become '?' under ASCII encoding; StartListen encodes its bodies
            // as UTF-8 and uses the byte[] overload instead.
            SendToBrowser(Encoding.ASCII.GetBytes(sData), ref mySocket);
        }

        /// <summary>
        /// 发送给请求者
        /// </summary>
        /// <param name="bSendData"></param>
        /// <param name="mySocket"></param>
        public void SendToBrowser(Byte[] bSendData, ref Socket mySocket)
        {
            int numBytes = 0;
            try
            {
                // Failures are logged rather than thrown, so callers go on to close the socket as
                // usual.
                if (mySocket.Connected)
                {
                    if ((numBytes = mySocket.Send(bSendData, bSendData.Length, 0)) == -1)
                        Console.WriteLine("Socket Error cannot Send Packet");
                    else
                    {
                        Console.WriteLine("No. of bytes send {0}", numBytes);
                    }
                }
                else
                    Console.WriteLine("连接失败....");
            }
            catch (Exception e)
            {
                Console.WriteLine("发生错误 : {0} ", e);
            }
        }
        /// <summary>
        /// Keeps reading from mySocket after the first read until the header end and the declared
        /// Content-Length of body bytes are present. It also stops when the peer closes (Receive
        /// returns 0) or a read times out, since the 1500 ms ReceiveTimeout makes Receive throw
        /// SocketException. Example: headers end at index 200 with Content-Length 50, so data must
        /// reach 254 bytes (200 + 4 + 50). Without a Content-Length line, iLength stays 0 and
        /// reading stops as soon as the headers are complete. It returns only the bytes actually
        /// received.
        /// </summary>
        private byte[] ReceiveRest(Socket mySocket, byte[] bReceive, int iRetVal)
        {
            var ms = new System.IO.MemoryStream();
            ms.Write(bReceive, 0, iRetVal);
            byte[] chunk = new byte[10240];
            // If the first read returned 0 bytes, the loop never runs and the result is empty.
            while (iRetVal > 0)
            {
                byte[] data = ms.ToArray();
                // ASCII decoding maps each byte to exactly one character, so the index of
                // "\r\n\r\n" is also a byte offset into data.
                string sHead = Encoding.ASCII.GetString(data);
                int iHeadEnd = sHead.IndexOf("\r\n\r\n");
                if (iHeadEnd >= 0)
                {
                    int iLength = 0;
                    foreach (string line in sHead.Substring(0, iHeadEnd).Split(new[] { "\r\n" }, StringSplitOptions.None))
                    {
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            int.TryParse(line.Substring(15).Trim(), out iLength);
                    }
                    // Body bytes are the total minus the header length and the 4 separator bytes.
                    if (data.Length - iHeadEnd - 4 >= iLength) break;
                }
                // A timeout or reset ends reading with whatever has arrived so far.
                try { iRetVal = mySocket.Receive(chunk, chunk.Length, SocketFlags.None); }
                catch (SocketException) { break; }
                ms.Write(chunk, 0, iRetVal);
            }
            return ms.ToArray();
        }

        private void SendError(string msg)
        {

        }

        /// <summary>
        /// 开始概听
        /// </summary>
        public void StartListen()
        {
            try
            {
                // Reassigned for every request before it is used.
                int iStartPos = 0;
                while (true)
                {
                    try
                    {
                        string strReceived;
                        // Blocks until a client connects; connections are handled one after
                        // another on this thread, so a slow client holds up the next.
                        Socket mySocket = myListener.AcceptSocket();
                        // Bounds each Receive, both here and in ReceiveRest, to 1500 ms.
                        mySocket.ReceiveTimeout = 1500;

                        if (mySocket.Connected)
                        {
                            // The first read takes at most 10240 bytes; ReceiveRest fetches the
                            // rest.
                            Byte[] bReceive = new Byte[10240];
                            String sBuffer;
                            int iRetVal = 0;
                            try
                            {
                                // A timeout here is answered with an error JSON under status 200,
                                // and the loop moves on to the next connection.
                                iRetVal = mySocket.Receive(bReceive, bReceive.Length, SocketFlags.None);
                            }
                            catch (SocketException sockErr)
                            {
                                Console.WriteLine("Error: Socket Exception.\n{0}\n{1}.", sockErr.Message, sockErr.ErrorCode);
                                sBuffer = RoutesHelper.GetErrorMsg("请求超时，请重新操作！");
                                var buffer = Encoding.GetEncoding("UTF-8").GetBytes(sBuffer);
                                SendHeader("HTTP/1.1", "text/html", buffer.Length, " 200 OK", ref mySocket);
                                SendToBrowser(buffer, ref mySocket);
                                mySocket.Close();
                                continue;
                            }
                            catch (ArgumentNullException argErr)
                            {
                                Console.WriteLine("Error : Argument Null Exception.\n{0}", argErr.Message);
                                sBuffer = RoutesHelper.GetErrorMsg("请求超时，请重新操作！");
                                var buffer = Encoding.GetEncoding("UTF-8").GetBytes(sBuffer);
                                SendHeader("HTTP/1.1", "text/html", buffer.Length, " 200 OK", ref mySocket);
                                SendToBrowser(buffer, ref mySocket);
                                mySocket.Close();
                                continue;
                            }
                            catch (ObjectDisposedException objErr)
                            {
                                Console.WriteLine("Error : Socket Disposed Exception Caught.\n{0}", objErr.Message);
                                sBuffer = RoutesHelper.GetErrorMsg("请求超时，请重新操作！");
                                var buffer = Encoding.GetEncoding("UTF-8").GetBytes(sBuffer);
                                SendHeader("HTTP/1.1", "text/html", buffer.Length, " 200 OK", ref mySocket);
                                SendToBrowser(buffer, ref mySocket);
                                mySocket.Close();
                                continue;
                            }
                            catch (System.Security.SecurityException securityErr)
                            {
                                Console.WriteLine("Error: Security Exception.\n{0}", securityErr.Message);
                                sBuffer = RoutesHelper.GetErrorMsg("请求超时，请重新操作！");
                                var buffer = Encoding.GetEncoding("UTF-8").GetBytes(sBuffer);
                                SendHeader("HTTP/1.1", "text/html", buffer.Length, " 200 OK", ref mySocket);
                                SendToBrowser(buffer, ref mySocket);
                                mySocket.Close();
                                continue;
                            }
                            bReceive = ReceiveRest(mySocket, bReceive, iRetVal);
                            // The whole request, header and body, is decoded as UTF-8.
                            strReceived = Encoding.UTF8.GetString(bReceive).TrimEnd('\0');
                            RoutesHelper.WriteLog(strReceived, "strReceived");
                            // The search starts at index 1; for "GET /onecertx?x HTTP/1.1" it
                            // finds the version token, and iStartPos points at its "H".
                            iStartPos = strReceived.IndexOf("HTTP", 1);
                            if (iStartPos > 0)
                            {
                                string sMethod = strReceived.Substring(0, strReceived.IndexOf(" "));
                                // Takes 8 characters such as "HTTP/1.1"; fewer remaining
                                // characters make Substring throw, which the loop's general catch
                                // logs.
                                String sHttpVersion = strReceived.Substring(iStartPos, 8);
                                string sMIMEHeader = "text/html";
                                if (sMethod.Equals("GET") || sMethod.Equals("POST"))
                                {
                                    if (sMethod.Equals("GET"))
                                    {
                                        // 获取请求的URL地址  
                                        sBuffer = strReceived.Substring(0, iStartPos - 1);
                                        // sBuffer is the request line up to the space before
                                        // "HTTP", for example "GET /onecertx?part=...", passed
                                        // whole because GetResponse splits at '?'.
                                        strReceived = RoutesHelper.GetResponse(sBuffer);
                                        var buffer = Encoding.GetEncoding("UTF-8").GetBytes(strReceived);
                                        SendHeader(sHttpVersion, sMIMEHeader, buffer.Length, " 200 OK", ref mySocket);
                                        SendToBrowser(buffer, ref mySocket);
                                        mySocket.Close();
                                    }
                                    else
                                    {
                                        var recStr = strReceived;
                                        // nStartIndex is just past "POST ", and nEndIndex is a
                                        // length, not an index. For the request line "POST /zcd
                                        // HTTP/1.1", where the last "HTTP" is the version, the
                                        // start is 5, "HTTP" is at 10, and the length 10-5-1=4
                                        // gives "/zcd".
                                        int nStartIndex = recStr.IndexOf(sMethod) + sMethod.Length + 1;
                                        int nEndIndex = recStr.LastIndexOf("HTTP") - nStartIndex - 1;
                                        //url  
                                        string url = recStr.Substring(nStartIndex, nEndIndex);


                                        // Exactly one blank-line separator is required; a body
                                        // that itself contains "\r\n\r\n" yields more pieces and
                                        // gets the error reply.
                                        var receArr = recStr.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None);
                                        if (receArr.Length == 2)
                                        {
                                            // The body takes the place of a query string: url
                                            // "/zcd" with body "part=..&total=1&sort=0" becomes
                                            // "/zcd?part=..&total=1&sort=0".
                                            strReceived = RoutesHelper.GetResponse(url + "?" + receArr[1]);
                                            var buffer = Encoding.GetEncoding("UTF-8").GetBytes(strReceived);
                                            SendHeader(sHttpVersion, sMIMEHeader, buffer.Length, " 200 OK", ref mySocket);
                                            SendToBrowser(buffer, ref mySocket);
                                            mySocket.Close();
                                        }
                                        else
                                        {
                                            strReceived = RoutesHelper.GetErrorMsg("请求数据不规范！");
                                            var buffer = Encoding.GetEncoding("UTF-8").GetBytes(strReceived);
                                            SendHeader(sHttpVersion, sMIMEHeader, buffer.Length, " 200 OK", ref mySocket);
                                            SendToBrowser(buffer, ref mySocket);
                                            mySocket.Close();
                                        }
                                    }
                                }
                                else
                                {
                                    // Methods other than GET and POST, such as OPTIONS, get an
                                    // error JSON with status 200.
                                    strReceived = RoutesHelper.GetErrorMsg("请求数据不规范！");
                                    var buffer = Encoding.GetEncoding("UTF-8").GetBytes(strReceived);
                                    SendHeader(sHttpVersion, sMIMEHeader, buffer.Length, " 200 OK", ref mySocket);
                                    SendToBrowser(buffer, ref mySocket);
                                    mySocket.Close();
                                }
                            }
                            else
                            {
                                // With no "HTTP" after the first character, the connection is
                                // closed without any reply.
                                Console.WriteLine("发生错误 : {0} ", "111");
                                mySocket.Close();
                                continue;
                            }
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // CloseServer stopped the listener: AcceptSocket no longer waits.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other error is logged and the loop goes on accepting connections.
                        Console.WriteLine("发生错误 : {0} ", ex);

                    }
                }
            }
            catch (Exception e)
            {
                // Reached only by exceptions outside the per-connection handling; the listening
                // thread then ends.
                Console.WriteLine("发生错误 : {0} ", e);
            }
        }
    }
}
