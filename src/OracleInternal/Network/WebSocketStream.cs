/*
 * Wraps a connected byte stream in the WebSocket protocol, in either the client or the server
 * role, for the sqlnet.oracle.com subprotocol. Handshake must run first. The client writes an HTTP
 * upgrade request carrying a random key and checks the server's accept hash; the server parses
 * that request and answers 101 Switching Protocols. After that, Write sends each call as one final
 * binary frame. Read uses the nested frame class to parse incoming headers, answer pings, handle
 * close frames and copy payload bytes into the caller's buffer. Two frame objects keep state
 * between calls: one for receiving and one for sending.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Security.Cryptography;
using OracleInternal.Common;

namespace OracleInternal.Network
{
  /// <summary>
  /// All reads and writes go through m_TcpStream. Seeking, Position and Length are not supported.
  /// </summary>
  internal class WebSocketStream : Stream
  {
    /// <summary>
    /// The role decides who speaks first in Handshake. It also decides whether outgoing frames
    /// carry the mask bit: clients set it, servers do not.
    /// </summary>
    internal enum WebSocketRoles 
    {
      WebSocketClient,
      WebSocketServer
    };

    /// <summary>
    /// Open is set at construction, Connecting after the first handshake message, and Connected
    /// after a successful handshake. Read sets Closing when a close frame arrives and Error on an
    /// unknown control opcode. Close moves Connected, Error and Closing to Closed.
    /// </summary>
    internal enum WebSocketState
    {
      Open,
      Connecting,
      Connected,
      Closing,
      Closed,
      Error
    }

    #region constants
    const string CRLF = "\r\n";

    /// <summary>
    /// The trailing space keeps the request line as "GET /uri HTTP/1.1 ". ParseHandshakeRequest
    /// compares against the trimmed form, after collapsing runs of whitespace to single spaces.
    /// </summary>
    const string HTTP_METHOD = "GET ";
    const string HTTP_VERSION = "HTTP/1.1 ";
    const string HOST_HEADER = "HOST: ";
    const string ORACLE_WEBSOCKET_SERVER_HEADER = "Server: Oracle SQLNET Websocket Server";
    const string UPGRADE_HEADER = "Upgrade: Websocket";
    const string CONNECTION_HEADER = "Connection: Upgrade";
    const string CONNECTION_CLOSE_HEADER = "Connection: Close";
    const string AUTHORIZATION_HEADER = "Authorization: Basic ";
    const string SWITCH_PROTOCOL_STATUS = "101 Switching Protocols";
    const string BAD_REQUEST_STATUS = "400 Bad Request";
    const string WEBSOCK_KEY_HEADER = "Sec-WebSocket-key: ";
    const string WEBSOCK_ACCEPT_HEADER = "Sec-WebSocket-Accept: ";
    const string WEBSOCK_PROTO_HEADER = "Sec-WebSocket-Protocol: ";
    const string WEBSOCK_VER_HEADER = "Sec-WebSocket-Version: 13";
    const string SERVER_HEADER = "SERVER: ";
    const string DATE_HEADER = "DATE: ";
    const string CONTENT_TYPE_HEADER = "Content-Type: text/html; charset=iso-8859-1";
    /// <summary>
    /// This is the fixed GUID from RFC 6455. GenerateResponseKey appends it to the client key
    /// before hashing.
    /// </summary>
    const string WEBSOCK_SERVER_UUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

    /// <summary>
    /// Sixteen random bytes encode to a 24-character Base64 key.
    /// </summary>
    const int SEC_WEBSOCKET_KEY_LENGTH = 16;
    /// <summary>
    /// A SHA-1 digest is 20 bytes, so the accept key is always 28 Base64 characters.
    /// </summary>
    const int SEC_WEBSOCKET_KEY_HASH_LENGTH = 20;

    /// <summary>
    /// GetHankshakeMessage treats the header block as complete once the received text ends with
    /// this blank line.
    /// </summary>
    const string HTTP_MESSAGE_HEADER_END = CRLF + CRLF;
    const string HTTP_BAD_REQUEST_MESSAGE =
      "HTTP/1.1 400 Bad Request\r\n" +
      "Server: Oracle SQLNET Websocket Server\r\n" +
      "Connection: Close\r\n" +
      "Content-Type: text/html; charset=iso-8859-1\r\n" +
      "\r\n" +
      "<!DOCTYPE HTML PUBLIC \"-//IETF//DTD HTML 2.0//EN\">\r\n" +
      "<HTML>\r\n" +
      "<head><title>400 Bad Request</title></head>\r\n" +
      "<body><h1>Bad Request</h1><p>Could not understand client request.<br /></p></body>\r\n" +
      "</html>\r\n";
    /// <summary>
    /// A second end marker: a client reading the 400 page stops at this closing tag, because that
    /// page's headers are followed by a body.
    /// </summary>
    const string HTTP_BAD_REQUEST_MESSAGE_END = "</html>" + CRLF;

    const string DEFAUL_SUBPROTOCOL = "sqlnet.oracle.com";

    /// <summary>
    /// Size of each chunk read while collecting handshake text.
    /// </summary>
    const int WEBSOCKET_BUFFER_LENGTH = 512;
    #endregion

    #region private fields
    /// <summary>
    /// Holds the enum's default, WebSocketClient, until Handshake assigns the real role.
    /// </summary>
    private WebSocketRoles m_WebSocketRole;
    ConnectionOption m_conOption;
    Stream m_TcpStream;
    WebSocketState m_WebSocketState;
    /// <summary>
    /// Raw random bytes of the client key. They are filled only on the client side.
    /// </summary>
    private byte[] m_Sec_WebSocket_Key = new byte[SEC_WEBSOCKET_KEY_LENGTH];
    /// <summary>
    /// On the client this is its own Base64 key; on the server it is the key copied from the
    /// request. In both cases it is the input to GenerateResponseKey.
    /// </summary>
    private string m_b64_Sec_WebSocket_Key;
    private string m_Sec_WebSock_Accept;
    byte[] m_WebSocket_Buffer = new byte[WEBSOCKET_BUFFER_LENGTH];

    /// <summary>
    /// Persists across Read calls, so a partly read header, or a payload larger than the caller's
    /// count, continues on the next call.
    /// </summary>
    WebSocketDataFrame m_rcv_frame_buf;
    /// <summary>
    /// Shared by Write and SendControlFrame. Each call rebuilds the header from index 0.
    /// </summary>
    WebSocketDataFrame m_snd_frame_buf;
    #endregion

    #region constructor and public methods
    /// <summary>
    /// Only stores the transport and prepares both frame buffers. No network I/O happens until
    /// Handshake.
    /// </summary>
    internal WebSocketStream(
      ConnectionOption conOption, Stream TcpStream)
    {
      m_conOption = conOption;
      m_TcpStream = TcpStream;

      m_rcv_frame_buf = new WebSocketDataFrame();
      m_rcv_frame_buf.Clear();

      m_snd_frame_buf = new WebSocketDataFrame();
      m_snd_frame_buf.Clear();

      m_WebSocketState = WebSocketState.Open;
    }

    /// <summary>
    /// Replaces only the transport. Frame buffers, role and state are kept as they are.
    /// </summary>
    internal void SetStream(Stream TcpStream)
    {
      m_TcpStream = TcpStream;
    }

    /// <summary>
    /// The client writes first and then reads; the server reads first and then writes. In both
    /// orders the state becomes Connecting between the two steps, and becomes Connected only if
    /// both succeed.
    /// </summary>
    internal void Handshake(WebSocketRoles role)
    {
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Entry, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.Handshake);

      m_WebSocketRole = role;
      try
      {
        if(m_WebSocketRole == WebSocketRoles.WebSocketClient)
        {
          SendHandshakeRequest();
          m_WebSocketState = WebSocketState.Connecting;
          ParseHandshakeResponse();
        }
        else
        {
          ParseHandshakeRequest();
          m_WebSocketState = WebSocketState.Connecting;
          SendHandshakeResponse();
        }
      }
      catch(Exception ex)
      {
        // Every failure is wrapped here, including the -6410, -6411 and -6413 errors raised by the
        // helpers, so callers see -6412 with the original as the inner exception. The state stays
        // Connecting or Open.
        throw new NetworkException(-6412, ex);
      }
      m_WebSocketState = WebSocketState.Connected;
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Exit, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.Handshake);

    }

    internal WebSocketRoles WebSocketRole
    {
      get
      {
        return m_WebSocketRole;
      }
    }

    internal WebSocketState State
    {
      get 
      {
        return m_WebSocketState;
      }
    }
    #endregion

    #region Overrides

    override public long Position
    {
      get
      {
        throw new System.NotImplementedException();
      }
      set
      {
        throw new System.NotImplementedException();
      }
    }

    override public long Length
    {
      get
      {
        throw new System.NotImplementedException();
      }
    }

    override public bool CanRead
    {
      get
      {
        return true;
      }
    }

    override public bool CanSeek
    {
      get
      {
        return false;
      }
    }

    override public bool CanWrite
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Only Connected, Error and Closing send a close frame. A stream still Open or Connecting is
    /// left untouched. An already Closed stream just repeats the base close.
    /// </summary>
    override public void Close()
    {
      if ((State == WebSocketState.Connected) || (State == WebSocketState.Error))
      {
        byte[] m_status;
        if (State == WebSocketState.Connected)
          m_status = BitConverter.GetBytes((ushort)
            WebSocketDataFrame.WebSocketDataFrameStatus.NORMAL_CLOSURE);
        else
          m_status = BitConverter.GetBytes((ushort)
            WebSocketDataFrame.WebSocketDataFrameStatus.PROTOCOL_ERROR);

        // Status codes go out big-endian, so 1000 (0x03E8) is sent as bytes 03 E8 on little-endian
        // hosts.
        if (BitConverter.IsLittleEndian)
          Array.Reverse(m_status);

        // Send failures are ignored so that Close still reaches the Closed state.
        try
        {
          SendControlFrame(WebSocketDataFrame.WebSocketDataFrameOpcode.CONNECTION_CLOSE, m_status, 0, m_status.Length);
        }
        catch (Exception) { }
        m_WebSocketState = WebSocketState.Closed;
      }
      else if (State == WebSocketState.Closing)
      {
        // Replies to a received close frame by echoing at most its first two control bytes, the
        // status code field.
        int m_length = Math.Min(m_rcv_frame_buf.ControlDataLength, 2);
        try
        {
          SendControlFrame(WebSocketDataFrame.WebSocketDataFrameOpcode.CONNECTION_CLOSE, m_rcv_frame_buf.ControlData, 0, m_length);
        }
        catch (Exception) { }
        m_WebSocketState = WebSocketState.Closed;
      }

      // The transport is only dereferenced here; this method does not call Close on it.
      if (State == WebSocketState.Closed)
      {
        m_TcpStream = null;
        base.Close();
      }
    }

    /// <summary>
    /// Returns payload bytes of data frames only. Ping and pong frames are consumed internally and
    /// the loop moves on to the next frame. A close frame, an unknown control opcode, or a
    /// zero-byte network read ends with a return of 0. The partially consumed frame stays in
    /// m_rcv_frame_buf. For example, with a 300-byte payload and count 100, this call returns 100
    /// and keeps PayloadLength 200. The next call skips header parsing, because FrameSize is still
    /// set, and continues with the payload.
    /// </summary>
    override public int Read(Byte[] buffer, int offset, int count)
    {
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Entry, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.Read);

      int iRecved = 0;
      bool bFetchData = true;
      while(bFetchData)
      {
        int toRead;
        // ReadWebSocketHeader returns how many more bytes it needs. Each read appends exactly that
        // many at Length, until the header (and, for ping or pong, the payload) is complete and it
        // returns 0.
        while((toRead = m_rcv_frame_buf.ReadWebSocketHeader()) > 0)
        {
          try
          {
            iRecved = m_TcpStream.Read(m_rcv_frame_buf.FrameBuffer, 
              m_rcv_frame_buf.Length, toRead);
          }
          catch(Exception ex)
          {
            if(ProviderConfig.m_bTraceLevelNetwork)
              _trace("Attempted to read " + toRead.ToString() + 
                " bytes for frame header");
            if(ProviderConfig.m_bTraceLevelNetwork)
              _trace("Exception occured - " + ex.ToString());
            throw ex;
          }
          // A zero-byte read means the peer ended the stream; 0 is reported to the caller as end
          // of data.
          if(iRecved > 0)
            m_rcv_frame_buf.Length += iRecved;
          else
          {
            if(ProviderConfig.m_bTraceLevelNetwork)
              Trace.Write(
                OracleTraceLevel.Network, OracleTraceTag.Exit, 
                OracleTraceClassName.WebSocketStream, 
                OracleTraceFuncName.Read);
            return 0;
          }
        }

        // Opcodes 8 and above are control frames. They never deliver data to the caller.
        if(m_rcv_frame_buf.OpCode >= WebSocketDataFrame.WebSocketDataFrameOpcode.CONNECTION_CLOSE)
        {
          if(m_rcv_frame_buf.OpCode == WebSocketDataFrame.WebSocketDataFrameOpcode.CONNECTION_CLOSE)
          {
            // Marks the peer's close so that Close echoes its status instead of sending a new one.
            m_WebSocketState = WebSocketState.Closing;
            Close();
            return 0;
          }
          else if(m_rcv_frame_buf.OpCode == WebSocketDataFrame.WebSocketDataFrameOpcode.PING)
          {
            // Answers a ping with a pong carrying the same control data. A failed send is ignored
            // and reading continues.
            try
            {
              SendControlFrame(WebSocketDataFrame.WebSocketDataFrameOpcode.PONG, 
                m_rcv_frame_buf.ControlData, 0, m_rcv_frame_buf.ControlDataLength);
            }
            catch(Exception) { }

            // Clearing lets the outer loop start parsing the next frame from an empty buffer.
            m_rcv_frame_buf.Clear();
          }
          else if(m_rcv_frame_buf.OpCode == WebSocketDataFrame.WebSocketDataFrameOpcode.PONG)
            m_rcv_frame_buf.Clear();
          else
          {
            // Opcodes above PONG have no handling. The Error state makes Close send status 1002.
            m_WebSocketState = WebSocketState.Error;
            Close();
            return 0;
          }
        }
        else
          bFetchData = false;
      }
        
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Sqlnet, 
          OracleTraceClassName.WebSocketStream, OracleTraceFuncName.Read, 
          "WS incoming Data Frame : frame length  = " +
            m_rcv_frame_buf.FrameSize.ToString() + 
            ", payload length = " + m_rcv_frame_buf.PayloadLength.ToString());
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(OracleTraceLevel.Network, OracleTraceTag.None, 
          OracleTraceClassName.WebSocketStream, OracleTraceFuncName.Read, 
          "WS incoming Data Frame meta data :");
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(OracleTraceLevel.Network, OracleTraceTag.Receive, 
          m_rcv_frame_buf.FrameBuffer, 0, m_rcv_frame_buf.FrameSize);

      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(OracleTraceLevel.Network, OracleTraceTag.Sqlnet, 
          OracleTraceClassName.WebSocketStream, OracleTraceFuncName.Read, 
          "WS buffer has overflow of " + m_rcv_frame_buf.Overflow.ToString()
           + ", requested to read " + count.ToString() + " bytes");
      // Payload bytes already sitting in the frame buffer behind the header are served first. When
      // there are any, only those are returned, even if fewer than count.
      int iPayloadCount = m_rcv_frame_buf.GetOverflow(buffer, offset, count);
      if(iPayloadCount > 0)
      {
        m_rcv_frame_buf.PayloadLength -= (ulong)iPayloadCount;
        // A fully delivered payload resets the frame, so the next Read parses a new header.
        if(m_rcv_frame_buf.PayloadLength == 0)
          m_rcv_frame_buf.Clear();
        if(ProviderConfig.m_bTraceLevelNetwork)
          Trace.Write(
            OracleTraceLevel.Network, OracleTraceTag.Exit, 
            OracleTraceClassName.WebSocketStream, OracleTraceFuncName.Read);
        return iPayloadCount;
      }

      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(OracleTraceLevel.Network, OracleTraceTag.None, 
          OracleTraceClassName.WebSocketStream, OracleTraceFuncName.Read, 
            "WS reads pay load from network");

      // iPayloadCount is 0 here, so the payload is read from offset onward in the caller's buffer.
      int iDstIdx = iPayloadCount;
      int iRemain = count - iPayloadCount;
      int toread = 0;
      while((iRemain > 0) && (m_rcv_frame_buf.PayloadLength > 0))
      {
        try
        {
          // Never reads past the current frame's payload. With count 512 and PayloadLength 300, at
          // most 300 bytes are requested.
          if((ulong)iRemain <= m_rcv_frame_buf.PayloadLength)
            toread = iRemain;
          else
            toread = (int)m_rcv_frame_buf.PayloadLength;
          iRecved = m_TcpStream.Read(buffer, offset + iDstIdx, toread);
        }
        catch(Exception ex)
        {
          if(ProviderConfig.m_bTraceLevelNetwork)
            _trace("Attempted to read " + toread.ToString() + 
              " bytes of  pay load");
          if(ProviderConfig.m_bTraceLevelNetwork)
            _trace("Exception occured - " + ex.ToString());
          throw ex;
        }

        // PayloadLength tracks bytes still unread in this frame. When it reaches 0 the loop stops,
        // even if the caller's buffer has room.
        if(iRecved > 0)
        {
          iDstIdx += iRecved;
          iRemain -= iRecved;
          m_rcv_frame_buf.PayloadLength -= (ulong)iRecved;
        }
        else
        {
          if(ProviderConfig.m_bTraceLevelNetwork)
            Trace.Write(
              OracleTraceLevel.Network, OracleTraceTag.Exit, 
              OracleTraceClassName.WebSocketStream, 
              OracleTraceFuncName.Read);
          return 0;
        }
      }

      // If count ran out first, the frame is kept so that the next Read resumes the remaining
      // payload.
      if(m_rcv_frame_buf.PayloadLength == 0)
        m_rcv_frame_buf.Clear();
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Exit, 
          OracleTraceClassName.WebSocketStream, OracleTraceFuncName.Read);
      return iDstIdx;
    }

    /// <summary>
    /// Each call becomes exactly one final binary frame whose payload length is count. The header
    /// and the payload go out as two separate writes.
    /// </summary>
    override public void Write(byte[] buffer, int offset, int count)
    {
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Entry, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.Write);

      bool MaskPayload;
      // Only the client sets the mask bit in the header.
      if(m_WebSocketRole == WebSocketRoles.WebSocketClient)
        MaskPayload = true;
      else
        MaskPayload = false;

      // The header is built at index 0 of the send buffer. After this call Length and FrameSize
      // are both the header size.
      m_snd_frame_buf.CreateWebSocketFrame(true,
        WebSocketDataFrame.WebSocketDataFrameOpcode.BINARY_FRAME,
        MaskPayload, 0, count);

      if (ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.None, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.Write, 
          "WS out-going Data Frame : frame size = " +
            (m_snd_frame_buf.FrameSize).ToString() + ", payload length = " +
            m_snd_frame_buf.PayloadLength.ToString());

      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Send, 
          m_snd_frame_buf.FrameBuffer, 0, m_snd_frame_buf.FrameSize);

      // Sends the header bytes only.
      m_TcpStream.Write(m_snd_frame_buf.FrameBuffer, 0, m_snd_frame_buf.Length);

      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(OracleTraceLevel.Network, OracleTraceTag.None, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.Write, 
          "WS sends payload of " + count.ToString() + " bytes");
        
      // The payload is written straight from the caller's buffer, right after its header.
      m_TcpStream.Write(buffer, offset, count);
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Exit, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.Write);
    }

    override public void SetLength(long value)
    {
      throw new System.NotImplementedException();
    }

    override public long Seek(long offset, System.IO.SeekOrigin origin)
    {
      throw new System.NotImplementedException();
    }

    override public void Flush()
    {
      m_TcpStream.Flush();
    }
    #endregion

    #region private methods
    /// <summary>
    /// helper function to send client handshake request with headers :
    /// 
    /// GET URI HTTP/1.1 CRLF
    /// HOST: HostAddress"/"HostName:PortNumber CRLF
    /// Upgrade: Websocket CRLF
    /// Connection: Upgrade CRLF
    /// Sec-WebSocket-key: random_16B_Base64_str CRLF
    /// Sec-WebSocket-Protocol: sqlnet.oracle.com CRLF
    /// Sec-WebSocket-Version: 13 CRLF
    /// Authorization: Basic Base64_str CRLF (only with a cloud user)
    /// CRLF
    /// 
    /// </summary>
    private void SendHandshakeRequest()
    {
      // Must run before ParseHandshakeResponse, which checks the server's accept value against the
      // key stored here.
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Entry, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.SendHandshakeRequest);
      // A fresh 16-byte random key is made for every handshake and kept in Base64 form.
      RNGCryptoRandom Rnd = new RNGCryptoRandom();
      Rnd.NextBytes(m_Sec_WebSocket_Key);
      m_b64_Sec_WebSocket_Key = Convert.ToBase64String(m_Sec_WebSocket_Key);

      // The explicit WEBSOCK_URI wins; the configured SQLNetURI is used only when it is null or
      // empty.
      string strURI = (string.IsNullOrEmpty(m_conOption.WEBSOCK_URI)) ?
      m_conOption.SNOConfig.SQLNetURI : m_conOption.WEBSOCK_URI;

      // The request path must start with a slash, so "sqlnet" becomes "/sqlnet".
      if (strURI.IndexOf("/", 0) != 0)
        strURI = "/" + strURI;

      string strRequest = 
        HTTP_METHOD + strURI + " " + HTTP_VERSION + CRLF +
        HOST_HEADER + m_conOption.Host + CRLF +
        UPGRADE_HEADER + CRLF +
        CONNECTION_HEADER + CRLF +
        WEBSOCK_KEY_HEADER + m_b64_Sec_WebSocket_Key + CRLF +
        WEBSOCK_PROTO_HEADER + DEFAUL_SUBPROTOCOL + CRLF +
        WEBSOCK_VER_HEADER + CRLF;
      // The trace copy gets the Authorization line with its value replaced by asterisks, so the
      // credentials never reach the trace.
      string strTraceRequest = strRequest;

      ASCIIEncoding ascii = new ASCIIEncoding();

      // As with the URI, an explicit WEBSOCK_UNAME takes precedence over the configured cloud
      // user. When both are empty, no Authorization header is sent.
      string strCloudUser = (string.IsNullOrEmpty(m_conOption.WEBSOCK_UNAME)) ? 
        m_conOption.SNOConfig.SQLNetCloudUser : m_conOption.WEBSOCK_UNAME;
      if (!string.IsNullOrEmpty(strCloudUser))
      {
        string strPasswd = SEPS.GetValue(m_conOption.m_SNOConfig, strCloudUser);

        // Basic authentication sends Base64 of "user:password" in ASCII. ASCIIEncoding turns any
        // non-ASCII character into '?'.
        string strBase64 = Convert.ToBase64String(ascii.GetBytes(strCloudUser + ":" + strPasswd));
        strRequest = strRequest 
          + AUTHORIZATION_HEADER + strBase64 + CRLF; 
        strTraceRequest = strTraceRequest
          + AUTHORIZATION_HEADER + "********" + CRLF;
      }


      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.None, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.SendHandshakeRequest, 
          "WS Handshake request :\n" + strTraceRequest);

      // The final blank line ends the header block. It is added after tracing, so the trace shows
      // the headers only.
      strRequest += CRLF;
      byte[] handshake = ascii.GetBytes(strRequest);

      m_TcpStream.Write(handshake, 0, handshake.Length);
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Exit, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.SendHandshakeRequest);
    }
    
    /// <summary>
    /// helper function to parse WebSocket client handshake request
    /// </summary>
    private void ParseHandshakeRequest()
    {
      // Accepts only a small fixed header set: exact Upgrade, Connection, subprotocol and version
      // lines, plus Host, Sec-WebSocket-key and Authorization Basic with any value. Any other line
      // throws -6410. For example, "Connection: keep-alive, Upgrade" is rejected because it does
      // not equal the fixed value.
      List<string> headerLines = GetHankshakeMessage();
      if(headerLines == null)
        throw new NetworkException(-6410);

      // The server compares against the configured URI exactly as stored; no leading slash is
      // added here, unlike on the client side.
      string strURI = m_conOption.SNOConfig.SQLNetURI;
      //parse GET status
      string status = Regex.Replace(headerLines[0], @"\s+", " ");
      // After collapsing whitespace, the request line must equal "GET " + URI + " HTTP/1.1",
      // ignoring case.
      if (!String.Equals(status, HTTP_METHOD + strURI + " " +
                  HTTP_VERSION.Trim(), StringComparison.InvariantCultureIgnoreCase))
        throw new NetworkException(-6410);

      for(int i = 1; i < headerLines.Count; i++)
      {
        status = Regex.Replace(headerLines[i], @"\s+", " ");
        // GetHankshakeMessage yields an empty string for the closing blank line. It is allowed
        // only in the last position.
        if((status == "") && (i == (headerLines.Count-1)))
          continue;
        if(String.Equals(status, UPGRADE_HEADER,     StringComparison.InvariantCultureIgnoreCase))
          continue;
        if(String.Equals(status, CONNECTION_HEADER,  StringComparison.InvariantCultureIgnoreCase))
          continue;
        if(String.Equals(status, WEBSOCK_PROTO_HEADER + DEFAUL_SUBPROTOCOL, StringComparison.InvariantCultureIgnoreCase))
          continue;
        if(String.Equals(status, WEBSOCK_VER_HEADER, StringComparison.InvariantCultureIgnoreCase))
          continue;

        char[] SP_DELIM = {' '};
        string[] name = status.Split(SP_DELIM);

        // Header names are matched on the first space-separated token including its colon, so
        // "Host:" matches but "Host :" does not.
        if(String.Equals(name[0], HOST_HEADER.Trim(), StringComparison.InvariantCultureIgnoreCase))
          continue;

        // Stores the client's key for SendHandshakeResponse. A key line with no value throws
        // IndexOutOfRangeException, which Handshake wraps as -6412.
        if(String.Equals(name[0], WEBSOCK_KEY_HEADER.Trim(), StringComparison.InvariantCultureIgnoreCase))
        {
          m_b64_Sec_WebSocket_Key = name[1];
          continue;
        }
        
        // Authorization needs at least three tokens, as in "Authorization: Basic xyz", and the
        // first two must read "Authorization: Basic".
        if (name.Length > 2)
        {
          if(!String.Equals(name[0] + " " + name[1], AUTHORIZATION_HEADER.Trim(), StringComparison.InvariantCultureIgnoreCase))
            throw new NetworkException(-6410);
        }
        else
          throw new NetworkException(-6410);
      }
    }

    /// <summary>
    /// send webSocket handshake response :
    /// 
    /// HTTP/1.1 101 Switching Protocols CRLF
    /// Upgrade: Websocket CRLF
    /// Connection: Upgrade CRLF
    /// Sec-WebSocket-Accept: GeneratedBase64Hash_of(SecWebSocketKey + GUID) CRLF
    /// Sec-WebSocket-Protocol: sqlnet.oracle.com CRLF
    /// Sec-WebSocket-Version: 13 CRLF CRLF
    /// </summary>
    private void SendHandshakeResponse()
    {
      // Answers with the accept hash of the key that ParseHandshakeRequest stored, so it must run
      // after that method.
      string response_key = GenerateResponseKey(m_b64_Sec_WebSocket_Key);
      string strResponse = 
        HTTP_VERSION + SWITCH_PROTOCOL_STATUS + CRLF +
        UPGRADE_HEADER + CRLF +
        CONNECTION_HEADER + CRLF +
        WEBSOCK_ACCEPT_HEADER + response_key + CRLF +
        WEBSOCK_PROTO_HEADER + DEFAUL_SUBPROTOCOL + CRLF +
        WEBSOCK_VER_HEADER + CRLF + CRLF;

      ASCIIEncoding ascii = new ASCIIEncoding();
      byte[] handshake = ascii.GetBytes(strResponse);

      m_TcpStream.Write(handshake, 0, handshake.Length);
    }

    /// <summary>
    /// The page ends with HTTP_BAD_REQUEST_MESSAGE_END, which lets the client's GetHankshakeMessage
    /// recognise it as a complete message.
    /// </summary>
    private void SendBadRequestResponse()
    {
      ASCIIEncoding ascii = new ASCIIEncoding();
      byte[] handshake = ascii.GetBytes(HTTP_BAD_REQUEST_MESSAGE);

      m_TcpStream.Write(handshake, 0, handshake.Length);
    }

    /// <summary>
    /// parse handshake response from server for client
    /// </summary>
    private void ParseHandshakeResponse()
    {
      // Requires the status line "HTTP/1.1 101 Switching Protocols". The fixed Upgrade,
      // Connection, subprotocol and version lines must match exactly, while Server and Date may
      // carry any value. The accept key must equal the hash of this client's key. Any other header
      // throws -6411, so a 400 page fails at the status line.
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Entry, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.ParseHandshakeResponse);
      List<string> headerLines = GetHankshakeMessage();
      if(headerLines == null)
        throw new NetworkException(-6411);

      if(ProviderConfig.m_bTraceLevelNetwork)
      {
        // Starting from null is harmless, because string concatenation treats null as empty.
        string strResp = null;
        for(int i = 0; i < headerLines.Count; i++)
          strResp = strResp + headerLines[i] + "\n";
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.None, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.Read, 
          "WS Handshake response :\n" + strResp);
      }

      //parse status
      string status = Regex.Replace(headerLines[0], @"\s+", " ");
      if(!String.Equals(status, "HTTP/1.1 " + SWITCH_PROTOCOL_STATUS, 
                 StringComparison.InvariantCultureIgnoreCase))
        throw new NetworkException(-6411);

      for(int i = 1; i < headerLines.Count; i++)
      {
        status = Regex.Replace(headerLines[i], @"\s+", " ");
        if((status == "") && (i == (headerLines.Count-1)))
          continue;

        if(String.Equals(status, UPGRADE_HEADER,     StringComparison.InvariantCultureIgnoreCase))
          continue;
        if(String.Equals(status, CONNECTION_HEADER,  StringComparison.InvariantCultureIgnoreCase))
          continue;
        if(String.Equals(status, WEBSOCK_PROTO_HEADER + DEFAUL_SUBPROTOCOL, StringComparison.InvariantCultureIgnoreCase))
          continue;
        if(String.Equals(status, WEBSOCK_VER_HEADER, StringComparison.InvariantCultureIgnoreCase))
          continue;

        char[] SP_DELIM = {' '};
        string[] name = status.Split(SP_DELIM);

        // An empty accept value is skipped without a check. A bare "Sec-WebSocket-Accept:" with no
        // token throws IndexOutOfRangeException.
        if(String.Equals(name[0], WEBSOCK_ACCEPT_HEADER.Trim(), StringComparison.InvariantCultureIgnoreCase))
        {
          string resp = name[1].Trim();
          if (resp.Length > 0)
          {
            // Recomputes the expected value from the key this client sent, then compares it to the
            // server's value case-sensitively, since Base64 is case-sensitive.
            string key = GenerateResponseKey(m_b64_Sec_WebSocket_Key);
            if (!String.Equals(resp, key, StringComparison.Ordinal))
            {
              if(ProviderConfig.m_bTraceLevelNetwork)
                Trace.Write(
                  OracleTraceLevel.Network, OracleTraceTag.None, 
                  OracleTraceClassName.WebSocketStream, 
                  OracleTraceFuncName.Read, 
                  resp + "is an invalid response key.\n");
              throw new NetworkException(-6411);
            }
          }
          continue;
        }
        
        if(String.Equals(name[0], SERVER_HEADER.Trim(),      StringComparison.InvariantCultureIgnoreCase))
          continue;
        if(String.Equals(name[0], DATE_HEADER.Trim(),        StringComparison.InvariantCultureIgnoreCase))
          continue;
        
        if(ProviderConfig.m_bTraceLevelNetwork)
          Trace.Write(
            OracleTraceLevel.Network, OracleTraceTag.None, 
            OracleTraceClassName.WebSocketStream, 
            OracleTraceFuncName.Read, 
            name[0].ToString() + "header is invalid.\n");
        // Reached for any header that no rule above accepted.
        throw new NetworkException(-6411);
      }
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Exit, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.ParseHandshakeResponse);
    }

    /// <summary>
    /// helper method to read hand shake message, both request and response
    /// </summary>
    /// <returns>list of tokens in hand shake message</returns>
    private List<string> GetHankshakeMessage()
    {
      // Reads the handshake in 512-byte chunks until the accumulated ASCII text ends with a blank
      // line or the 400 page's closing tag. It then splits the text into trimmed lines. For
      // "HTTP/1.1 101 ...\r\nUpgrade: Websocket\r\n\r\n" it returns the status line, "Upgrade:
      // Websocket" and a final empty string. It never returns null.
      bool bHandShakeMessageEnd = false;
      string msgStr = null;
      ASCIIEncoding ascii = new ASCIIEncoding();
      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Entry, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.GetHankshakeMessage);
      do
      {
        int iRecvLength = m_TcpStream.Read(m_WebSocket_Buffer, 0, 
          m_WebSocket_Buffer.Length);
        if(iRecvLength > 0)
        {
          msgStr += ascii.GetString(m_WebSocket_Buffer, 0, iRecvLength);
          // The end test looks only at the tail of the accumulated text. At least five characters
          // must be present before it is tried.
          if(msgStr.Length > HTTP_MESSAGE_HEADER_END.Length)
          {
            if(msgStr.Substring(msgStr.Length - HTTP_MESSAGE_HEADER_END.Length)
              .Equals(HTTP_MESSAGE_HEADER_END, StringComparison.InvariantCultureIgnoreCase))
              bHandShakeMessageEnd = true;
            else if (msgStr.Substring(msgStr.Length - HTTP_BAD_REQUEST_MESSAGE_END.Length)
              .Equals(HTTP_BAD_REQUEST_MESSAGE_END, StringComparison.InvariantCultureIgnoreCase))
              bHandShakeMessageEnd = true;
          }
        }
        else
          throw new NetworkException(-6412);
      } while(!bHandShakeMessageEnd);
        
      List<string> Lines = new List<string>();

      int idx = 0;
      while(idx < (msgStr.Length))
      {
        // Skips leading characters that are not letters or digits. When none remain, idx stays
        // put, so the closing CRLF yields an empty line.
        int beginFieldName = GetIndexOfFirstAlphaNumeric(msgStr, idx);
        idx = (beginFieldName < 0 ? idx : beginFieldName);
        int endFieldName = msgStr.IndexOf(CRLF, idx);
        // Text after the last CRLF with no terminator makes the message malformed.
        if(endFieldName < 0)
          throw new NetworkException(-6413);

        // When the CRLF is at index 0 the substring takes the two CRLF characters themselves, and
        // Trim then reduces that to an empty string.
        string keyValue = 
          msgStr.Substring(idx, (endFieldName == 0 ? 
          CRLF.Length : (endFieldName - idx)));
        Lines.Add(keyValue.Trim());
        idx = endFieldName + CRLF.Length;
      }

      if(ProviderConfig.m_bTraceLevelNetwork)
        Trace.Write(
          OracleTraceLevel.Network, OracleTraceTag.Exit, 
          OracleTraceClassName.WebSocketStream, 
          OracleTraceFuncName.GetHankshakeMessage);

      return Lines;
    }
    #region helper methods
    /// <summary>
    /// get first alphanumeric starting from index 
    /// </summary>
    /// <param name="message"></param>
    /// <param name="index"></param>
    /// <returns>index of first alphanumeric character</returns>
    private int GetIndexOfFirstAlphaNumeric(string message, int index)
    {
      // Returns -1 when no letter or digit exists at or after index, including when index is past
      // the end.
      for(int i = index; i < message.Length; i++)
      {
        if(Char.IsLetterOrDigit(message, i))
          return i;
      }
      return -1;
    }
    /// <summary>
    /// generate web socket response key
    ///  To form the response, the server concatenates:
    ///     - The client's randomly generated Sec-WebSocket-Key
    ///     - The GUID "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"
    ///  The result is passed through SHA1, and the hash is base64 encoded.
    /// </summary>
    /// <returns>response key</returns>
    private string GenerateResponseKey(string keyString)
    {
      // The client key plus the fixed GUID is trimmed and hashed with SHA-1. All 20 digest bytes
      // are encoded, giving a 28-character value that ends in '='.
      string key = keyString + WEBSOCK_SERVER_UUID;
      byte[] SHA1Bytes = System.Text.Encoding.ASCII.GetBytes(key.Trim());

      SHA1Managed mgSHA1 = new SHA1Managed();
      key = Convert.ToBase64String(mgSHA1.ComputeHash(SHA1Bytes, 0, SHA1Bytes.Length), 0,
        SEC_WEBSOCKET_KEY_HASH_LENGTH);

      return key;
    }
    #endregion
    /// <summary>
    /// send a ping, close or pong message
    /// </summary>
    /// <param name="opCode">WebSocketDataFrameOpcode</param>
    /// <param name="controlData">Control Message byte stream</param>
    /// <param name="offset"></param>
    /// <param name="count"></param>
    private void SendControlFrame(WebSocketDataFrame.WebSocketDataFrameOpcode opCode, 
      byte[] controlData, int offset, int count)
    {
      // Only CONNECTION_CLOSE, PING and PONG are accepted. Payloads over 125 bytes are rejected by
      // CreateWebSocketFrame with ArgumentOutOfRangeException.
      if ((opCode < WebSocketDataFrame.WebSocketDataFrameOpcode.CONNECTION_CLOSE) || 
        (opCode > WebSocketDataFrame.WebSocketDataFrameOpcode.PONG))
        throw new ArgumentException();
        
      bool MaskPayload;
      if(m_WebSocketRole == WebSocketRoles.WebSocketClient)
        MaskPayload = true;
      else
        MaskPayload = false;

      // Unlike Write, the control payload is copied into the send buffer right after the header,
      // and the whole frame goes out in one write. A header of at most 6 bytes plus 125 data bytes
      // fits the 131-byte buffer.
      m_snd_frame_buf.CreateWebSocketFrame(true, opCode, MaskPayload, 0, count);
      Array.Copy(controlData, offset, 
        m_snd_frame_buf.FrameBuffer, m_snd_frame_buf.Length, count);

      if(ProviderConfig.m_bTraceLevelNetwork)
      {
        Trace.Write(OracleTraceLevel.Network, OracleTraceTag.None, 
          OracleTraceClassName.WebSocketStream, OracleTraceFuncName.Read, "WS out-going Control Frame :");
        Trace.Write(OracleTraceLevel.Network, OracleTraceTag.Send,
          m_snd_frame_buf.FrameBuffer, 0, m_snd_frame_buf.Length + count);
      }
      m_TcpStream.Write(m_snd_frame_buf.FrameBuffer, 
        0, m_snd_frame_buf.Length + count);
    }
    /// <summary>
    /// trace network message
    /// </summary>
    /// <param name="msg"></param>
    private static void _trace(string msg)
    {
      // Prefixes the message with the calling method's name, taken from the stack frame one level
      // up.
      string _name = new System.Diagnostics.StackFrame(1).GetMethod().Name + "(): " + msg;
      Trace.Write(
        OracleTraceLevel.Network, OracleTraceTag.Sqlnet, 
        OracleTraceClassName.WebSocketStream, 
        OracleTraceFuncName._trace, _name);
    }

    #endregion

    /// <summary>
    /// helper class for WebSocket data frame
    /// </summary>
    private class WebSocketDataFrame 
    {
      #region constants
      /// <summary>
      /// Opcode values from RFC 6455. Values of 8 and above are control frames, and the code relies
      /// on this ordering in its comparisons.
      /// </summary>
      internal enum WebSocketDataFrameOpcode
      {
        CONTINUATION_FRAME = 0x0,
        TEXT_FRAME = 0x1,
        BINARY_FRAME = 0x2,
        CONNECTION_CLOSE = 0x08,
        PING = 0x09,
        PONG = 0xA
      }

      /// <summary>
      /// Close status codes. They are sent as big-endian 16-bit values in a close frame's payload.
      /// </summary>
      internal enum WebSocketDataFrameStatus : ushort
      {
        NORMAL_CLOSURE = 1000,
        GOING_AWAY = 1001,
        PROTOCOL_ERROR = 1002,
        UNACCEPTABLE_DATA = 1003,
        // reserved 1004~1006
        // UTF-8 conformance check failed 1007.	
        // Policy violation 1008.	
        // Message too big to process 1009.	
        // Unknown extension in server handshake 1010.	
        // Unexpected server result 1011
        // Error in IANA 1012~2999.	
        // Reserved for future use 3000	
        // Registered 3001.	
        // Unregistered 3002-3999.	
        // Unregistered 4000-4999.	
      }

      // WebSocket Data Frame Format : 
      // 
      // |  PayLoad size  |      Byte Idx       | Prefix bytes dealt with :
      //  ---------------   -------------------   -----------------------------
      //       0 ~ 125            0 ~ 127(0x7F)    2 (head + first 7 bits)
      //     126 ~ 65535      128 ~ 131(0x83)      2 + 2 = 4
      // 65536 ~ 2^63-1      132 ~ 139            2 + 8 = 10
      const int WEBSOCKET_FIN_OPCODE_OFFSET = 0;
      /// <summary>
      /// Several of these layout constants are not referenced by the methods below, which use
      /// literal offsets instead.
      /// </summary>
      const int WEBSOCKET_FIN_OPCODE_LENGTH = 1;
      const int WEBSOCKET_MASK_LENGTH7_OFFSET = 1;
      const int WEBSOCKET_MASK_LENGTH7_LENGTH = 1;
      const int WEBSOCKET_PAYLOAD16_OFFSET = 2;
      const int WEBSOCKET_PAYLOAD16_LENGTH = 2;
      const int WEBSOCKET_PAYLOAD64_OFFSET = 2;
      const int WEBSOCKET_PAYLOAD64_LENGTH = 8;
      const int WEBSOCKET_MASKKEY_LENGTH = 4;
      const int WEBSOCKET_DATAFRAME_MIN_SIZE = 2;

      const int WEBSOCKET_CONTROL_FRAME_DATA_LENGTH = 125;
      /// <summary>
      /// Selects the opcode from the low four bits of the first header byte.
      /// </summary>
      byte OPCODE_MASK 	= 0x0F;

      // masking bits
      byte PAYLOAD_MASK = 0x80;
      /// <summary>
      /// Length markers in the 7-bit field: 126 means a 16-bit length follows, 127 means a 64-bit
      /// length follows.
      /// </summary>
      byte PAYLOAD16 		= 126;
      byte PAYLOAD64 		= 127;

      /// <summary>
      /// 131 bytes hold the largest control frame: 2 header bytes, a 4-byte mask key and 125 data
      /// bytes. The 14-byte maximum data frame header also fits.
      /// </summary>
      const int WEBSOCKET_DATAFRAME_MAX_SIZE  = 131;

      // fin and rsv bits
      const byte FIN = 0x80;
      const byte RSV = 0x70;
      #endregion

      #region private fields

      /// <summary>
      /// Holds the frame header, followed by any bytes read beyond it.
      /// </summary>
      byte[] m_dataframe;

      /// <summary>
      /// how many bytes in m_dataframe is valid
      /// m_dataframe_length >= m_dataframe_size
      /// </summary>
      int m_dataframe_length;
      /// <summary>
      /// the size of current message header in dataframe
      /// </summary>
      int m_dataframe_size;
      /// <summary>
      /// overflow offset of m_dataframe
      /// </summary>
      int m_overflow_offset;
      /// <summary>
      /// overflow byte size of m_dataframe
      /// </summary>
      int m_overflow_length;

      /// <summary>
      /// Bytes of payload still to deliver. For received frames, Read counts it down.
      /// </summary>
      ulong m_payload_length;
      bool m_Payload_Masked;
      UInt32 m_Payload_MaskKey;
      WebSocketDataFrameOpcode m_Opcode;

      // Data of a received control frame
      byte[] m_control_data = new byte[WEBSOCKET_CONTROL_FRAME_DATA_LENGTH];
      /// <summary>
      /// Set only for opcodes above CONNECTION_CLOSE, and left unchanged by Clear.
      /// </summary>
      int m_control_data_length;

      #endregion

      #region constructors
      internal WebSocketDataFrame()
      {
        // A masked control frame header (6 bytes) plus up to 125 bytes of data
        m_dataframe = new byte[WEBSOCKET_DATAFRAME_MAX_SIZE];
      }

      /// <summary>
      /// Never allocates fewer than 131 bytes, so header parsing and control frames always fit.
      /// </summary>
      internal WebSocketDataFrame(int Size)
      {
        m_dataframe = new byte[Math.Max(Size, WEBSOCKET_DATAFRAME_MAX_SIZE)];
      }

      #endregion

      #region public methods
      internal byte[] FrameBuffer
      {
        get
        {
          return m_dataframe;
        }
      }

      internal byte[] ControlData
      {
        get
        {
          return m_control_data;
        }
      }

      internal int ControlDataLength
      {
        get
        {
          return m_control_data_length;
        }
        set
        {
          m_control_data_length = value;
        }
      }

      internal WebSocketDataFrameOpcode OpCode
      {
        get
        {
          return m_Opcode;
        }
      }

      internal int FrameSize
      {
        get 
        {
          return m_dataframe_size;
        }
      }

      internal int Size
      {
        get
        {
          return m_dataframe.Length;
        }
      }

      internal int Length
      {
        get
        {
          return m_dataframe_length;
        }
        set
        {
          m_dataframe_length = value;
        }
      }

      internal int Overflow
      {
        get
        {
          return m_overflow_length;
        }
        set
        {
          m_overflow_length = value;
        }
      }

      internal ulong PayloadLength
      {
        get
        {
          return m_payload_length;
        }
        set
        {
          m_payload_length = value;
        }
      }

      internal void Clear()
      {
        // Resets the parse state so the next ReadWebSocketHeader starts a new frame.
        // m_overflow_offset and the control data are not reset; GetOverflow ignores the offset
        // while Overflow is 0.
        Array.Clear(m_dataframe, 0, m_dataframe.Length);
        m_dataframe_length      = 0;
        m_dataframe_size        = 0;
        m_overflow_length       = 0;
        m_payload_length        = 0;
        m_Payload_Masked        = false;
        m_Payload_MaskKey       = 0;
        m_Opcode						    = WebSocketDataFrameOpcode.CONTINUATION_FRAME;
      }

      /// <summary>
      /// helper function to read ws header, to find out ws frame length and detect overflow
      /// </summary>
      /// <returns>if ws header is incomplete, return bytes missing and size is 0.</returns>
      internal int ReadWebSocketHeader()
      {
        // A nonzero FrameSize means the current frame's header is already parsed, which is how
        // Read resumes a partly delivered payload.
        if(this.m_dataframe_size > 0)
          return 0;

        if(Length == 0)
          return 2;

        if(Length >= 2)
        {
          if (ProviderConfig.m_bTraceLevelNetwork)
            Trace.Write(OracleTraceLevel.Network, OracleTraceTag.None, 
              OracleTraceClassName.WebSocketStream, OracleTraceFuncName.Read, "WS: Processing meta data");

          //
          // |  PayLoad size  |      Byte Idx       | Prefix bytes dealt with :
          //  ---------------   -------------------   -----------------------------
          //  0 ~ 125            0 ~ 127(0x7F)    2 (head + first 7 bits)
          //  126 ~ 65535      128 ~ 131(0x83)      2 + 2 = 4
          //  65536 ~ 2^63-1      132 ~ 139            2 + 8 = 10
          //
          //  frame_size is used to hold length to be read from ws frame buffer.
          //
          m_dataframe_size = 2;
          // The low seven bits give either the payload length or a marker. For example, 0xFE in
          // byte 1 means masked with a 16-bit length, so the header is 2 + 2 + 4 = 8 bytes.
          byte length7 = (byte)(m_dataframe[1] & ~PAYLOAD_MASK);
          // control frames carry at most 125 bytes with a 7 bit length
          if (((WebSocketDataFrameOpcode)(m_dataframe[0] & OPCODE_MASK) >= WebSocketDataFrameOpcode.CONNECTION_CLOSE)
            && (length7 > WEBSOCKET_CONTROL_FRAME_DATA_LENGTH))
          {
            m_dataframe_size = 0;
            throw new NetworkException(-6413);
          }
          if (length7 == PAYLOAD16)
            m_dataframe_size += 2;
          else if (length7 == PAYLOAD64)
            m_dataframe_size += 8;

          m_Payload_Masked = false;
          if((m_dataframe[1] & PAYLOAD_MASK) != 0)
          {
            m_dataframe_size += 4;
            m_Payload_Masked = true;
          }

          // The size is reset so that the next call recomputes it from the first two bytes. With 2
          // of 8 header bytes present, this returns 6.
          if(Length < m_dataframe_size)
          {
            //We have not read full ws header, return number of bytes missing
            int toRead = m_dataframe_size - Length;
            m_dataframe_size = 0;
            return toRead;
          }

          //
          // get everything needed for later data fetching
          //
          m_Opcode = (WebSocketDataFrameOpcode) (m_dataframe[0] & OPCODE_MASK);
          // The mask key is read in host byte order. It is stored but not applied to any payload
          // in this class.
          if(m_Payload_Masked)
            m_Payload_MaskKey = (UInt32) BitConverter.ToInt32(m_dataframe,
              m_dataframe_size - 4);

          if(length7 == PAYLOAD16)
          {
            byte[] tmp = new byte[2];
            Array.Copy(m_dataframe, 2, tmp, 0, 2);
            if(BitConverter.IsLittleEndian)
              Array.Reverse(tmp);
            // Extended lengths are big-endian on the wire. For example, bytes 03 E8 give a payload
            // of 1000.
            m_payload_length = (ulong)BitConverter.ToUInt16(tmp, 0);
          }
          else if(length7 == PAYLOAD64)
          {
            byte[] tmp = new byte[8];
            Array.Copy(m_dataframe, 2, tmp, 0, 8);
            if(BitConverter.IsLittleEndian)
              Array.Reverse(tmp);
            m_payload_length = (ulong)BitConverter.ToInt64(tmp, 0);
          }
          else
            m_payload_length = length7;

          //
          // frame_buffer[0, frame_size) holds ws header + masking key,
          // frame_buffer[frame_size, frame_length) holds payload already read
          // (the overflow).
          //
          m_overflow_length = Length - m_dataframe_size;
          m_overflow_offset = m_dataframe_size;

          // In this case, copy control frame into buffer too.
          if (m_Opcode > WebSocketDataFrameOpcode.CONNECTION_CLOSE)
          {
            if (m_payload_length > 0)
            {
              if ((ulong)m_overflow_length < m_payload_length)
              {
                m_dataframe_size = 0;
                return (int)((long)m_payload_length - m_overflow_length);
              }
              m_control_data_length = GetOverflow(ControlData, 0, Overflow);
            }
          }
          return 0;
        }

        // Only reached when a single byte is present, so exactly one more byte is requested.
        return 2 - Length;
      }

      /// <summary>
      /// Copies at most count bytes and advances the overflow cursor. With Overflow 10 and count 4,
      /// four bytes are copied, 6 remain, and the offset moves forward by 4.
      /// </summary>
      internal int GetOverflow(byte[] buffer, int offset, int count)
      {
        if (Overflow == 0)
          return 0;

        int toCopy = Math.Min(Overflow, count);
        Array.Copy(FrameBuffer, m_overflow_offset, buffer, offset, toCopy);

        Overflow -= toCopy;
        m_overflow_offset += toCopy;

        return toCopy;
      }

      //
      // Create header of WebSocket data frame (RFC6455)
      //
      // PayloadLen size        header bytes
      // ---------------   ------------------------------
      // 0 ~ 125            2 (7 bits immediate length)
      // 126 ~ 65535        2 + 2 (length marker 126, 16 bit length)
      // 65536 ~ 2^63-1     2 + 8 (length marker 127, 64 bit length)
      //
      // If MASK is set to 1, the 4 bytes MaskingKey follow immediately.
      // A MaskingKey of 0x00000000 has no effect on the payload.
      //
      internal void CreateWebSocketFrame(bool FinalSegment, 
        WebSocketDataFrameOpcode Opcode, bool MaskPayload, UInt32 MaskKey,
        int PayloadSize)
      {
        // Writes only the header, starting at index 0, and leaves Length equal to the header size
        // so the payload can follow. A payload of 100 gives a 2-byte header, 1000 gives 126 plus a
        // 2-byte length (4 bytes), and 70000 gives 127 plus an 8-byte length (10 bytes). With
        // MaskPayload set, the header grows by 4 more bytes.
        if((Opcode >= WebSocketDataFrameOpcode.CONNECTION_CLOSE)
          && (PayloadSize > WEBSOCKET_CONTROL_FRAME_DATA_LENGTH))
            throw new ArgumentOutOfRangeException();

        // We don't compress/extend now, therefore, RSV need to be 0
        m_dataframe[0] = (byte)((FinalSegment ? (byte)FIN : (byte)0) |
          (byte)Opcode);

        // The mask bit is set first; the length bits are OR-ed in below.
        m_dataframe[1] = (byte)((MaskPayload ? (byte)PAYLOAD_MASK : (byte)0));
      
        // Create length header
        if(PayloadSize < PAYLOAD16)
        {
          m_dataframe_length = 2;
          m_dataframe_size = 2;
          m_dataframe[1] |= (byte)PayloadSize;
        }
        else if(PayloadSize <= 65535)
        {
          // Create longer length header
          m_dataframe_length = 4;
          m_dataframe_size = 2;
          m_dataframe[1] |= PAYLOAD16;
          byte[] tmp = BitConverter.GetBytes((ushort)PayloadSize);

          if(BitConverter.IsLittleEndian)
            Array.Reverse(tmp);

          Array.Copy(tmp, 0, m_dataframe, 2, 2);
          m_dataframe_size += 2;
        }
        else
        {
          // Create even longer length header
          m_dataframe_length = 10;
          m_dataframe_size = 2;
          m_dataframe[1] |= (byte)PAYLOAD64;

          byte[] tmp = BitConverter.GetBytes((ulong)PayloadSize);
          if(BitConverter.IsLittleEndian)
            Array.Reverse(tmp);
          Array.Copy(tmp, 0, m_dataframe, 2, 8);
          m_dataframe_size += 8;
        }

        m_payload_length = (ulong)PayloadSize;

        if(MaskPayload)
        {
          m_Payload_MaskKey = MaskKey;

          // The key bytes are written in host byte order directly after the length field.
          byte[] tmpBytes = BitConverter.GetBytes(MaskKey);
          Array.Copy(tmpBytes, 0, m_dataframe, m_dataframe_size,
            tmpBytes.Length);
          m_dataframe_size += tmpBytes.Length;
        }
        else
          m_Payload_MaskKey = 0;

        // length of data held from index 0
        m_dataframe_length = m_dataframe_size;
      }
      #endregion
    }
  }
}
