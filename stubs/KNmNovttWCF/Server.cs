// Stand-in for the Kactus application server: listens on 127.0.0.1, speaks what NetTcpBinding(SecurityMode.None)
// sends (.NET Message Framing, binary session encoding) and hands each call to a KNmNovttService, one per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmNovttBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace KNmNovttWCF
{
    public class Server
    {
        const string Ns = "http://kactus";
        readonly TcpListener listener;
        readonly List<TcpClient> connections = new List<TcpClient>();
        readonly SqliteConnection db = KNmNovttService.CreateDatabase();

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("KNmNovttWCF stand-in listening on 127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static Server Start(int port)
        {
            return new Server(port);
        }

        Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (connections)
                foreach (var connection in connections)
                    connection.Close();
            db.Close();
        }

        void Accept()
        {
            try {
                while (true) {
                    var connection = listener.AcceptTcpClient();
                    connection.NoDelay = true;
                    lock (connections) connections.Add(connection);
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) {
                // the listener was stopped
            }
        }

        void Serve(TcpClient connection)
        {
            var service = new KNmNovttService(db);
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(1 << 20, 1 << 20);
            try {
                using (connection) {
                    var stream = connection.GetStream();
                    while (true) {
                        switch (stream.ReadByte()) {
                            // The version bytes are skipped unchecked in this stub, while a WCF
                            // net.tcp listener answers a version it does not support with an
                            // UnsupportedVersion framing fault.
                            case 0x00: stream.ReadExactly(new byte[2]); break;              // version
                            case 0x01: case 0x03: stream.ReadExactly(new byte[1]); break;   // mode, known encoding
                            // The via is read and dropped, so this stub serves any path; a WCF
                            // net.tcp listener answers a via with no endpoint behind it with an
                            // EndpointNotFound framing fault.
                            case 0x02: stream.ReadExactly(new byte[ReadSize(stream)]); break; // via
                            case 0x0C: stream.WriteByte(0x0B); break;                       // preamble end: ack
                            case 0x06:                                                      // sized envelope
                                int size = ReadSize(stream);
                                byte[] buffer = buffers.TakeBuffer(size);
                                stream.ReadExactly(buffer, 0, size);
                                var request = encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, size), buffers);
                                var reply = encoder.WriteMessage(Answer(service, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply.Array, reply.Offset, reply.Count);
                                buffers.ReturnBuffer(reply.Array);
                                break;
                            case 0x07: stream.WriteByte(0x07); return;                      // end
                            default: return;
                        }
                    }
                }
            }
            catch (IOException) {
                // the connection was closed
            }
            catch (ObjectDisposedException) {
                // the stand-in was stopped
            }
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7) {
                int b = stream.ReadByte();
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return size;
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type, name, Ns, new[] { typeof(object[]) });
        }

        static Type PartType(ParameterInfo parameter)
        {
            return parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
        }

        // Calls the operation named by the request's Action with the parameters of its body, and answers its result,
        // its ref and out parameters, or a fault with the operation's error.
        static Message Answer(KNmNovttService service, Message request)
        {
            string action = request.Headers.Action;
            string name = action.Substring(action.LastIndexOf('/') + 1);
            Console.WriteLine(name);
            MethodInfo method = typeof(IKNmNovttWCF).GetMethod(name);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(name, Ns);
            foreach (var parameter in parameters.Where(p => !p.IsOut))
                args[parameter.Position] = Serializer(PartType(parameter), parameter.Name).ReadObject(body);

            Message reply;
            try {
                object result = method.Invoke(service, args);
                var parts = new List<(Type, string, object)>();
                if (method.ReturnType != typeof(void))
                    parts.Add((method.ReturnType, name + "Result", result));
                foreach (var parameter in parameters.Where(p => p.ParameterType.IsByRef))
                    parts.Add((PartType(parameter), parameter.Name, args[parameter.Position]));
                reply = Message.CreateMessage(request.Version, action + "Response", new Parts(name + "Response", parts));
            }
            catch (TargetInvocationException e) {
                reply = Message.CreateMessage(request.Version, FaultCode.CreateSenderFaultCode(null), e.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        class Parts : BodyWriter
        {
            readonly string element;
            readonly List<(Type type, string name, object value)> parts;

            public Parts(string element, List<(Type, string, object)> parts) : base(true)
            {
                this.element = element;
                this.parts = parts;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(element, Ns);
                foreach (var (type, name, value) in parts)
                    Serializer(type, name).WriteObject(writer, value);
                writer.WriteEndElement();
            }
        }
    }
}
