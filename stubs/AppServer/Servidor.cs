// Stand-in for the application server, which can't be had here. It speaks net.tcp itself over a
// TcpListener (no WCF service host is served for .NET) and answers through one Servicio a
// connection. Run: dotnet run --project stubs/AppServer -- PORT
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
using KNmRcnmcBD.ServiceReference;

namespace AppServer
{
    public class Servidor
    {
        static readonly string Ns = typeof(IKNmRcnmcWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;

        readonly TcpListener listener;
        readonly List<TcpClient> conexiones = new List<TcpClient>();

        public Servidor(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        static void Main(string[] args)
        {
            new Servidor(int.Parse(args[0])).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var cliente = listener.AcceptTcpClient();
                        lock (conexiones)
                            conexiones.Add(cliente);
                        new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (conexiones)
            {
                foreach (var cliente in conexiones)
                    cliente.Close();
                conexiones.Clear();
            }
        }

        static void Atender(TcpClient cliente)
        {
            var servicio = new Servicio();
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                var red = cliente.GetStream();
                while (true)
                {
                    switch (red.ReadByte())
                    {
                        case 0x00:
                            Leer(red, new byte[2]);
                            break;
                        case 0x01:
                        case 0x03:
                            red.ReadByte();
                            break;
                        case 0x02:
                            Leer(red, new byte[LeerTamano(red)]);
                            break;
                        case 0x0C:
                            red.WriteByte(0x0B);
                            break;
                        case 0x06:
                            var tamano = LeerTamano(red);
                            var datos = Leer(red, buffers.TakeBuffer(tamano));
                            var pedido = encoder.ReadMessage(new ArraySegment<byte>(datos, 0, tamano), buffers);
                            var respuesta = encoder.WriteMessage(Responder(servicio, pedido), int.MaxValue, buffers);
                            red.WriteByte(0x06);
                            for (var n = respuesta.Count; ; n >>= 7)
                            {
                                red.WriteByte((byte)(n > 0x7F ? (n & 0x7F) | 0x80 : n));
                                if (n <= 0x7F)
                                    break;
                            }
                            red.Write(respuesta.Array, respuesta.Offset, respuesta.Count);
                            buffers.ReturnBuffer(respuesta.Array);
                            break;
                        case 0x07:
                            red.WriteByte(0x07);
                            return;
                        default:
                            return;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            finally
            {
                cliente.Close();
            }
        }

        static int LeerTamano(Stream red)
        {
            int tamano = 0, b;
            for (var desplazamiento = 0; ; desplazamiento += 7)
            {
                if ((b = red.ReadByte()) < 0)
                    throw new IOException();
                tamano |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return tamano;
            }
        }

        static byte[] Leer(Stream red, byte[] datos)
        {
            red.ReadExactly(datos, 0, datos.Length);
            return datos;
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        static string Texto(object valor)
        {
            return valor is object[] arreglo ? "{" + string.Join(", ", arreglo.Select(Texto)) + "}" : valor?.ToString() ?? "null";
        }

        static Message Responder(Servicio servicio, Message pedido)
        {
            var accion = pedido.Headers.Action;
            var op = accion.Substring(accion.LastIndexOf('/') + 1);
            var metodo = typeof(IKNmRcnmcWCF).GetMethod(op);
            var parametros = metodo.GetParameters();
            var args = new object[parametros.Length];
            var lector = pedido.GetReaderAtBodyContents();
            lector.ReadStartElement(op, Ns);
            foreach (var p in parametros.Where(p => !p.IsOut))
                args[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
            Console.WriteLine(op + " " + string.Join(", ", parametros.Where(p => !p.IsOut).Select(p => Texto(args[p.Position]))));
            Message respuesta;
            try
            {
                var resultado = metodo.Invoke(servicio, args);
                respuesta = Message.CreateMessage(pedido.Version, accion + "Response", new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(op + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, op + "Result").WriteObject(escritor, resultado);
                    foreach (var p in parametros.Where(p => p.ParameterType.IsByRef))
                        Serializador(p.ParameterType, p.Name).WriteObject(escritor, args[p.Position]);
                    escritor.WriteEndElement();
                }));
            }
            catch (TargetInvocationException e)
            {
                // Sends the message of any exception the Servicio method throws as the fault
                // reason, with code Sender. A WCF service host does that only for FaultException
                // and, unless IncludeExceptionDetailInFaults is set, sends a generic reason for
                // other exceptions.
                respuesta = Message.CreateMessage(pedido.Version, new FaultCode("Sender"), e.InnerException.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        class Cuerpo : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escribir(escritor);
            }
        }
    }
}
