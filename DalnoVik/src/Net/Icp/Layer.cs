/*
 * Base for layers that turn packet objects into Base64 text with BinaryFormatter and back, and
 * that open or create MSMQ queues by path. Deserialization resolves type names only within this
 * assembly, so a string naming a type from anywhere else fails with SerializationException.
 */
using System;
using System.IO;
using System.Messaging;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DalnoVik.Net.Icp {
    internal abstract class Layer {

        // Packets are this library's own types; any other type in a received string is refused.
        private sealed class PacketDeserializationBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                // The assembly name from the stream is ignored and only the type name is looked
                // up; Assembly.GetType returns null rather than throwing when the type is absent,
                // hence the explicit check.
                Type packetType = typeof(Layer).Assembly.GetType(typeName);
                if (packetType == null)
                    throw new SerializationException(string.Format("Type {0} is not a packet type", typeName));
                return packetType;
            }
        }

        protected string Serialize(object packet) {
            string serializedString;
            MemoryStream memoryStream = new MemoryStream();
            try {
                BinaryFormatter bF = new BinaryFormatter();
                bF.Serialize(memoryStream, packet);
                // Base64 turns the binary stream into text, which Deserialize can convert back to
                // the same bytes.
                serializedString = Convert.ToBase64String(memoryStream.ToArray());
            }
            catch (SerializationException) {
                throw;
            }
            finally {
                memoryStream.Close();
            }
            return serializedString;
        }

        protected object Deserialize(string serializedPacket) {
            object packet;
            // Input that is not valid Base64 throws FormatException here, before the formatter or
            // the binder is reached.
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(serializedPacket));
            try {
                BinaryFormatter bF = new BinaryFormatter();
                bF.Binder = new PacketDeserializationBinder();
                packet = bF.Deserialize(memoryStream);
            }
            catch (SerializationException) {
                throw;
            }
            finally {
                memoryStream.Close();
            }
            return packet;
        }

        protected MessageQueue OpenQueue(string queueName, bool create) {
            DalnoVik.Diagnostics.Tracer.LogEntrance(string.Format("{0}", queueName));
            MessageQueue mQueue = null;
            // When create is false, a missing queue raises a plain Exception; when true,
            // MessageQueue.Create makes it with default settings.
            if (!MessageQueue.Exists(queueName)) {
                if (!create)
                    throw new Exception(string.Format("Queue {0} not found on this computer", queueName));
                mQueue = MessageQueue.Create(queueName);
                if (Diagnostics.Tracer.Enabled)
                    Diagnostics.Tracer.Log(string.Format("Created queue {0}", queueName));
            }
            else {
                mQueue = new MessageQueue(queueName);
                if (Diagnostics.Tracer.Enabled)
                    Diagnostics.Tracer.Log(string.Format("Opened queue {0}", queueName));
            }
            Diagnostics.Tracer.LogExit();
            return mQueue;
        }

    }
}
