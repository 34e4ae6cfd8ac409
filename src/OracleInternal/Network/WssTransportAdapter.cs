/*
 * Carries network traffic over a WebSocket layered on an inner TCP or TCPS adapter, chosen from
 * the connection's protocol ("ws" or "wss"). On the client side, Connect creates and connects the
 * inner adapter, then ConnectIterate wraps the inner stream in a WebSocketStream and runs the
 * client handshake. On the server side, Listen creates the inner adapter and listens, and Answer
 * accepts a client, runs the server handshake and returns a new adapter holding both. Send,
 * GetStream, Connected and Disconnect all go through m_WebSocketStream, so they need a successful
 * ConnectIterate or Answer first.
 */
using System;
using System.Net.Sockets;
using System.Collections.Specialized;
using OracleInternal.Common;
using System.IO;

namespace OracleInternal.Network
{
  internal class WssTransportAdapter : ITransportAdapter
  {
    /// <summary>
    /// Both protocol names are matched case-insensitively in CreateTcpConnection, so "WSS" and
    /// "Wss" also select TCPS.
    /// </summary>
    internal const string WSS_PROTOCOL = "wss";
    internal const string WS_PROTOCOL = "ws";

    protected bool m_Connected;

    /// <summary>
    /// Set to true only when the inner adapter is TCPS; NeedReneg returns this flag, so
    /// renegotiation happens only over wss.
    /// </summary>
    protected bool m_WSS = false;

    protected ConOraBufPool m_OraBufPool = null;
    protected ConnectionOption m_conOption = null;
    protected WebSocketStream m_WebSocketStream = null;

    /// <summary>
    /// Created by CreateTcpConnection and stays null until Connect or Listen has run.
    /// </summary>
    private ITransportAdapter m_TcpConnection;

    internal WssTransportAdapter(NameValueCollection socketOptions)
    { }

    /// <summary>
    /// Used by Answer for accepted connections; conOption is not stored, so m_conOption remains
    /// null in adapters built this way.
    /// </summary>
    internal WssTransportAdapter(ConnectionOption conOption, ITransportAdapter tcpConnection, WebSocketStream webSocketStream)
    {
      m_TcpConnection = tcpConnection;
      m_WebSocketStream = webSocketStream;
    }
    // connect as a client
    public void Connect(ConnectionOption conOption)
    {
      if (ProviderConfig.m_bTraceLevelNetwork)
        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Entry,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.Connect);
      // Stored because ConnectIterate later hands it to the WebSocketStream constructor, so
      // Connect must run before ConnectIterate.
      m_conOption = conOption;
      CreateTcpConnection(conOption);
      m_TcpConnection.Connect(conOption);
      if (ProviderConfig.m_bTraceLevelNetwork)
        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Exit,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.Connect);
    }

    // connect as a client
    // returns a connected stream
    public Stream ConnectIterate()
    {
      if (ProviderConfig.m_bTraceLevelNetwork)
        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Entry,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.ConnectIterate);
      // Cleared first so that when the inner adapter yields no stream, the method returns null
      // rather than a stale WebSocket.
      m_WebSocketStream = null;
      Stream stream = m_TcpConnection.ConnectIterate();
      if (stream != null)
      {
        m_WebSocketStream = new WebSocketStream(m_conOption, stream);
        m_WebSocketStream.Handshake(WebSocketStream.WebSocketRoles.WebSocketClient);

        // A handshake that returns without reaching the Connected state is turned into
        // NetworkException 12538.
        if (m_WebSocketStream.State != WebSocketStream.WebSocketState.Connected)
        {
          if (ProviderConfig.m_bTraceLevelNetwork)
            OracleInternal.Common.Trace.Write(
              OracleTraceLevel.Network,
              OracleTraceTag.Sqlnet,
              OracleTraceClassName.WssTransportAdapter,
              OracleTraceFuncName.ConnectIterate, "WebSocket failed to connect\n");

          throw new NetworkException(12538);
        }
      }

      if (ProviderConfig.m_bTraceLevelNetwork)
        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Exit,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.ConnectIterate);

      return (Stream)m_WebSocketStream;
    }

    // create a listens point on the production address
    // and set up the connection
    public void Listen(ConnectionOption conOption)
    {
      CreateTcpConnection(conOption);

      m_TcpConnection.Listen(conOption);
    }

    // accepts a client connection (server only)
    public ITransportAdapter Answer(ConnectionOption conOption)
    {
      // wait for a client
      ITransportAdapter tcpAdapter = m_TcpConnection.Answer(conOption);
      WebSocketStream webSocketStream;
      try
      {
        // If creating the stream or the server handshake throws, the accepted inner adapter is
        // disconnected before rethrowing, so the accepted socket is not left open.
        webSocketStream = new WebSocketStream(conOption, tcpAdapter.GetStream());

        webSocketStream.Handshake(WebSocketStream.WebSocketRoles.WebSocketServer);
      }
      catch
      {
        tcpAdapter.Disconnect();
        throw;
      }

      // A handshake that completes but does not reach Connected disconnects the inner adapter and
      // returns null instead of throwing.
      if (webSocketStream.State == WebSocketStream.WebSocketState.Connected)
        return new WssTransportAdapter(conOption, tcpAdapter, webSocketStream);
      else
      {
        tcpAdapter.Disconnect();
        return null;
      }
    }

    // closes connection
    public void Disconnect()
    {
      // The WebSocket layer is closed before the inner transport beneath it, and all references
      // are then dropped.
      m_WebSocketStream.Close();
      m_TcpConnection.Disconnect();
      m_WebSocketStream = null;
      m_TcpConnection = null;
      m_OraBufPool = null;
    }

    // We need the raw stream whenever there is authentication involved
    // i.e. when we use SSL or Websocket
    // The raw stream gives us access to the raw socket layer.
    public Stream GetStream()
    {
      return (Stream)m_WebSocketStream;
    }

    /// <summary>
    /// Always null; a socket is reachable only through GetTestSocket, which asks the inner adapter.
    /// </summary>
    public Socket GetSocket()
    {
      return null;
    }

    public Socket GetTestSocket()
    {
      return m_TcpConnection.GetTestSocket();
    }

    /// <summary>
    /// Always false, matching SendUrgent, which does nothing.
    /// </summary>
    public bool UrgentDataSupported()
    {
      return false;
    }

    // send out-of-band data (ttc expedited message) to server
    public void SendUrgent(byte[] data, int offset, int length)
    { }

    // sends buffer to server
    public void Send(OraBuf OB)
    {
      OraArraySegment[] buffers = OB.the_ByteSegments;

      try
      {
        // With exactly two segments, the whole m_buf up to m_curlen goes out in one Write;
        // otherwise each segment is written in turn. For example, a count of 3 gives three Write
        // calls. Any exception is wrapped in NetworkException 12571 with the original as inner
        // exception.
        if (OB.the_ByteSegments_Count == 2)
          m_WebSocketStream.Write(OB.m_buf, 0, OB.m_curlen);
        else
          for (int i = 0; i < OB.the_ByteSegments_Count; i++)
          {
            OraArraySegment o = buffers[i];
            m_WebSocketStream.Write(o.Array, o.Offset, o.Count);
          }
      }
      catch (Exception e)
      {
        throw new NetworkException(12571, e);
      }
    }

    public void BeginAsyncReceives(OraBuf.AsyncReceiveCallback Callback,
                                   int AsyncBufferSize)
    {
      // Nothing is started here; receiving happens through the stream returned by GetStream.
      return;
    }

    // Sets buffer pool
    public ConOraBufPool OraBufPool
    {
      set { m_OraBufPool = value; }
    }

    public bool Connected
    {
      get
      {
        if (m_WebSocketStream.State != WebSocketStream.WebSocketState.Connected)
        {
          return false;
        }
        return true;
      }
    }

    public bool NeedReneg
    {
      get
      {
        return m_WSS;
      }
    }

    // Do an SSL handshake
    public void Renegotiate(ConnectionOption conOption)
    {
      if (ProviderConfig.m_bTraceLevelNetwork)
        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Entry,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.Renegotiate);

      // Over plain ws this is skipped, so the call only traces.
      if (NeedReneg)
      {
        try
        {
          // A failure in the inner TCPS renegotiation is rewrapped with code -6414.
          m_TcpConnection.Renegotiate(conOption);
        }
        catch (Exception e)
        {
          throw new NetworkException(-6414, e);
        }
        // After renegotiation, the inner adapter's current stream is installed beneath the
        // existing WebSocketStream with SetStream, keeping the same WebSocket object; a null
        // stream also raises -6414.
        Stream stream = m_TcpConnection.GetStream();
        if (stream != null)
        {
          m_WebSocketStream.SetStream(stream);
        }
        else
        {
          throw new NetworkException(-6414);
        }
      }

      if (ProviderConfig.m_bTraceLevelNetwork)
        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Exit,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.Renegotiate);
    }

    /// <summary>
    /// Simple method to Create a TCP Connection object
    /// </summary>
    /// <param name="conOption ">The connection options to use while creating the connection.</param>
    private void CreateTcpConnection(ConnectionOption conOption)
    {
      if (ProviderConfig.m_bTraceLevelNetwork)
        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Entry,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.CreateTcpConnection);

      // The protocol decides both the inner adapter type and m_WSS; any other value throws 12538
      // before m_TcpConnection or m_WSS change.
      if (String.Equals(conOption.Protocol, WSS_PROTOCOL, StringComparison.InvariantCultureIgnoreCase))
      {
        m_TcpConnection = new TcpsTransportAdapter((NameValueCollection)null);
        m_WSS = true;
      }

      else if (String.Equals(conOption.Protocol, WS_PROTOCOL, StringComparison.InvariantCultureIgnoreCase))
      {
        m_TcpConnection = new TcpTransportAdapter((NameValueCollection)null);
        m_WSS = false;
      }
      else
        throw new NetworkException(12538);

      if (ProviderConfig.m_bTraceLevelNetwork)
      {
        String msg = (m_WSS ? "TCPS" : "TCP") + "connection object created.\n";
        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Sqlnet,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.CreateTcpConnection, msg);

        OracleInternal.Common.Trace.Write(
          OracleTraceLevel.Network,
          OracleTraceTag.Exit,
          OracleTraceClassName.WssTransportAdapter,
          OracleTraceFuncName.CreateTcpConnection);
      }

    }

  }
}
