/*
 * Internal contracts for creating a network sender from a URL and for a socket whose async methods
 * take SocketAsyncEventArgs and return bool, as Socket's methods of the same names do.
 */
namespace NLog.Internal.NetworkSenders
{
    using System.Net.Sockets;

    internal interface INetworkSenderFactory
    {
        NetworkSender Create(string url);
    }

    internal interface ISocket
    {
        bool ConnectAsync(SocketAsyncEventArgs args);

        void Close();

        bool SendAsync(SocketAsyncEventArgs args);

        bool SendToAsync(SocketAsyncEventArgs args);
    }
}
