/*
 * Pings a host with hand-built ICMP echo requests over raw sockets and returns the round trip in
 * milliseconds. One static receiver thread reads every incoming ICMP packet, while each Echo call
 * sends on its own socket. The two sides share a table of pending requests keyed by message id.
 * Echo registers an entry and waits on its event; the receiver stamps the reply time and sets that
 * event. Echo starts the receiver on demand and waits until it signals it is listening before
 * sending anything.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace DalnoVik.Net.Icmp
{
	public class Icmp
	{
		//defines ICMP message types
		private const int ICMP_ECHO_REPLY = 0;
		private const int ICMP_DEST_UNREACH = 3;
		private const int ICMP_ECHO_REQUEST = 8;
		private const int ICMP_TTL_EXPIRE = 11;

		/// <summary>
		/// Count of data bytes per request: 8 header bytes plus 32 data bytes, behind a 20-byte IP
		/// header, make the 60-byte reply the receiver accepts.
		/// </summary>
		private const int PACKET_SIZE = 32;
		/// <summary>
		/// Used only as the length of the receive buffer, which is larger than the 60-byte reply.
		/// </summary>
		private const int MAX_TTL = 256;

		/// <summary>
		/// Starts at a random value and is advanced under the type lock by GetNextId, so concurrent
		/// Echo calls get distinct ids.
		/// </summary>
		private static ushort lastId;

		/// <summary>
		/// Filled and emptied by Echo and read by the receiver thread, with keys being boxed ushort
		/// message ids.
		/// </summary>
		private static Hashtable sentICMPMessages;
		private static Thread recieverThread;
		/// <summary>
		/// The receiver sets this just before each receive and resets it when its thread ends, so
		/// Echo blocks until a listener exists.
		/// </summary>
		private static ManualResetEvent recieverThreadLock;

		static Icmp()
		{
			//initiate the static fields
			sentICMPMessages = Hashtable.Synchronized(new Hashtable(500));
			recieverThread = null;

			//create our ICMP message identifier and default it to a random number.
			// Later when sending out messages this number will be incremented for each message
			Random r = new Random(Environment.TickCount);
			// Random.Next excludes its upper bound, so the first id lies in 0 to 65534.
			lastId = (ushort)r.Next(0, UInt16.MaxValue);
			r = null;

			recieverThread = null;
			recieverThreadLock = new ManualResetEvent(false);
		}

		/// <summary>
		/// Starts a fresh receiver when none exists or the last one has ended, for example after
		/// its 10-second receive timeout ended its loop.
		/// </summary>
		private static void VerifyRecieverThread()
		{
			//lock this opration to make sure two threads dont run at once.  two threads being
			// created would be a bad thing
			lock(typeof(Icmp))
			{
				if (recieverThread == null || !recieverThread.IsAlive)
				{
					recieverThread = new Thread(new ThreadStart(recieveIncomingIcmpMessages));
					recieverThread.Name = "Icmp Reciever Thread";
					recieverThread.Start();
				}//end if we need to start a reciever thread.
			}//end locking
		}

		/// <summary>
		/// Opens and binds a throwaway raw ICMP socket so that missing rights fail here, before any
		/// id or table entry is used; the exception reaches Echo's caller unchanged.
		/// </summary>
		private static void VerifyUseOfRawSockets()
		{
			//verify that we can get a raw socket
			Socket test = null;
			IPEndPoint remotePoint = null;
			EndPoint tempPoint = null;
			try
			{
				test = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
				remotePoint = new IPEndPoint(IPAddress.Any, 0);
				//have to create a temp EndPoint of the object type EndPoint in order to bind.
				tempPoint = remotePoint;
				test.Bind(tempPoint);
			}
			catch
			{
				//if we throw an error then their is a problem using raw sockets
				throw;
			}
			finally
			{
				//close and dispose of anything that might still be open.
				if (test != null)
				{
					test.Close();
				}
				test = null;
				remotePoint = null;
				tempPoint = null;
			}
		}

		private static ushort GetNextId()
		{
			ushort nextId;
			
			//Create a lock to make sure two instances of this program do not run at
			// the same time and create two ID's that are the same.
			lock(typeof(Icmp))
			{
				// Returns the value before the increment: with lastId at 100, the call returns 100
				// and leaves 101.
				ushort localLastId = lastId;
				lastId++;
				nextId = (ushort)(localLastId % UInt16.MaxValue);
			}	//end locking

			return nextId;
		}

		/// <summary>
		/// timeOut bounds both the send and the wait for the reply in milliseconds; a missing reply
		/// ends in a SocketException carrying the timeout error code.
		/// </summary>
		public static int Echo(IPAddress targetIP, int ttl, int timeOut)
		{
			//Before we perform the Icmp echo we need to perform some checks
			// 1) Verify that the current OS supports raw sockets and that we are Admin, if not ICMP will fail
			// 2) Verify that the Echo Reciever Thread is Running, if not then we won't get back Responses
			VerifyUseOfRawSockets();
			// Echo relies on the receiver already listening, since a reply that arrives before the
			// receive call would not be matched.
			VerifyRecieverThread();
			//wait until the thread has actually told us that they are running before we continue.
			while (!recieverThreadLock.WaitOne(timeOut, false))
			{
				VerifyRecieverThread();
			}

			//default the return value
			int responseTime = 0;

			//create our own socket and remote point since we are the ones sending the message
			Socket sendingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
			// Declared outside the try so the finally block can remove the table entry under this
			// id.
			ushort messageId = 0;

			try
			{
				//moth remote and local endpoints need to be bound with a port number before we
				// send our message even though in Icmp there is no such thing as port numbers
				IPEndPoint remotePoint = new IPEndPoint(targetIP, 0);

				//record this message's identifier so that we can tell other responses apart
				messageId = GetNextId();

				//Create tracking object to track our pending message and hopefully its corresponding response
				SentICMPMessage sentMessage = new SentICMPMessage();

				//create the message packet that gets sent with the Icmp request
				byte[] sendBytes = CreateIcmpMessagePacket(messageId, 0, PACKET_SIZE);

				//Configure socket
				sendingSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, ttl);
				sendingSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, timeOut);

				int bytesSent = 0;
				//send the message
				IPEndPoint localEndPoint = new IPEndPoint(Dns.GetHostEntry(Dns.GetHostName()).AddressList[0], 0);
				// The entry is added before SendTo so that even a very fast reply finds its id in
				// the table.
				sentICMPMessages.Add(messageId, sentMessage);
				sentMessage.synchronizationObject = new ManualResetEvent(false);
				sentMessage.sentTime = DateTime.Now;
				bytesSent = sendingSocket.SendTo(sendBytes, sendBytes.Length, SocketFlags.None, remotePoint);
				if (bytesSent == -1)
				{
					throw new SocketException();
				}

				//wait for a message to come in from anywhere (doesn't have to be the remote point to which we sent the message
				//  SendingSocket should not be used again since it has now been locked onto the remote point from which it recived
				//  its message.
				sentMessage.synchronizationObject.WaitOne(timeOut, false);

				//check to see if we have timed out and recieved back the message
				if (sentMessage.recieveTime.Year != 1)
				{
					// recieveTime keeps its default value of year 1 unless the receiver stamped
					// it; sent at 10:00:00.000 and stamped at 10:00:00.015, this gives 15.
					responseTime = (int)(sentMessage.recieveTime - sentMessage.sentTime).TotalMilliseconds;
				}
				else
				{
					//if we timeout then throw an exception.
					throw new SocketException(10060);
				}
			}
			catch (SocketException se)
			{
				//if we get any errors while sending out an ICMP message then we need to clean up any open connections and rethrow
				// the exception
				throw se;
			}
			catch (System.Exception ee)
			{
				throw ee;
			}
			finally
			{
				//Close and dispose of our socket and ICMP message
				sendingSocket.Close();
				// Removing the id here also means a late reply for a timed-out request fails the
				// receiver's Contains check and is only printed.
				sendingSocket = null;

				//remove the ICMP message from the table
				sentICMPMessages.Remove(messageId);
			}

			return responseTime;
		}

		//Create the bytes that get sent with an ICMP request
		private static byte[] CreateIcmpMessagePacket(ushort icmpMessageId, ushort icmpMessageSequenceNumber, int numberOfDataBytes)
		{
			//create an array of bytes to represent the message
			byte[] packet = new byte[numberOfDataBytes + 8];	//allocate space for number of data bytes specified plus the 8 extra bytes in the ICMP packet header

			// Layout: byte 0 is the type, byte 1 the code, bytes 2-3 the checksum, bytes 4-5 the
			// id, bytes 6-7 the sequence number, and data starts at byte 8.
			packet[0] = ICMP_ECHO_REQUEST;	//message type = Echo request
			packet[1] = 0;	//ICMP code = 0
			//copyt the bytes for the checksum.  at this point put in 0 just to allocate the correct number of bytes
			Array.Copy(BitConverter.GetBytes((ushort)0), 0, packet, 2, 2);
			// BitConverter uses machine byte order, and the receiver reads the id back with
			// BitConverter too, so the match compares like with like.
			Array.Copy(BitConverter.GetBytes(icmpMessageId), 0, packet, 4, 2);	//copy ICMP message id into array
			Array.Copy(BitConverter.GetBytes(icmpMessageSequenceNumber), 0, packet, 6, 2);	//copy sequence number into array

			for (int i = 0; i < numberOfDataBytes; i++)
			{
				//fill the data section of the ICMP message with asterisks.  we don't really need to do this but
				// many implementations seem to.
				packet[i + 8] = 42;
			}//end for

			//caclulate checksum of the package
			int checksum = 0;
			//the checksum is the sum of the 16bit simple binary representation (ignoring any overflow bits)
			for (int i = 0; i < packet.Length; i += 2)
			{
				// Reads the packet two bytes at a time, so the packet length must be even; 32 data
				// bytes give 40 bytes, or 20 words.
				checksum += Convert.ToInt32(BitConverter.ToUInt16(packet, i));
			}//end for
			// Ones' complement folding: a running sum of 0x12345 becomes 0x1 + 0x2345 = 0x2346,
			// and the next line adds any carry that this addition produced.
			checksum = (checksum >> 16) + (checksum & 65535);	//fold the high 16 bits into the low 16 bits
			checksum += (checksum >> 16);	//add any remaining carry
			//Have to inverse the bits of the checksum

			//insert the checksum into the icmp message packet
			Array.Copy(BitConverter.GetBytes((ushort)~checksum), 0, packet, 2, 2);
			
			//return the packet
			return packet;
		}//end CreateIcmpMessagePacket

		/// <summary>
		/// Body of the receiver thread: it binds one raw socket and loops, matching echo replies to
		/// pending requests until a socket error or timeout ends the loop.
		/// </summary>
		private static void recieveIncomingIcmpMessages()
		{
			//Create a socket and remote endpoint over which we will retrieve ICMP messages
			Socket recievingSocket = null;

			try
			{
				//create a raw socket with the protocol of icmp
				recievingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);

				//moth remote and local endpoints need to be bound with a port number before we
				// send our message even though in Icmp there is no such thing as port numbers
				IPHostEntry addressOfHost = Dns.GetHostEntry(Dns.GetHostName());
				// Binds to any local IPv4 address, so replies arriving on every local address are
				// seen by this socket.
				IPEndPoint localPoint = new IPEndPoint(IPAddress.Any, 0);

				//byte[] associated with the message we recieve back
				int bytesRecieved = 0;
				byte[] recieveBytes = new byte[MAX_TTL];

				//create a blank ip endpoint for remote point
				//Since we don't know the endpoint that will send the information we have to bond our remote endpoint
				// as a wildcard to any incomming IP
				IPEndPoint remotePoint = new IPEndPoint(IPAddress.Any, 0);
				// ReceiveFrom needs an EndPoint reference, so the wildcard IPEndPoint is passed
				// through this base-typed variable.
				EndPoint tempRemotePoint = (EndPoint)remotePoint;

				//set the timeout on the socket to 10 seconds.
				recievingSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 10000);

				//bond the socket with a specific endpoint.  The endpoint that we give here
				// is the local IP.  The Bytes received when a response comes back are all
				// received by the local IP
				recievingSocket.Bind(localPoint);

				// A receive timeout throws SocketException, which breaks this loop; the thread
				// then ends and the next Echo call starts a new one.
				while(true)
				{
					try
					{
						//Signal that we are about to start listening
						recieverThreadLock.Set();

						//recieve a message
						bytesRecieved = recievingSocket.ReceiveFrom(recieveBytes, recieveBytes.Length, SocketFlags.None, ref tempRemotePoint);
						if (bytesRecieved == -1)
						{
							throw new SocketException();
						}
						//immediately record the time of the response so that we can offer an accurate response time
						DateTime responseRecievedTime = DateTime.Now;


						//there is a lot of extra information in the bytes that are reiceived back.  the IP adress
						//  is in bytes 12-15
						//the message type is in byte 20
						//the message code is in byte 21
						//the ICMP Identifier is in byte 24
						//the ICMP Sequence Number is in bytes 26
						byte messageType = recieveBytes[20];
						// These offsets assume a 20-byte IP header in front of the ICMP message:
						// type at 20, code at 21 and id at 24 (20 + 4).
						byte messageIcmpCode = recieveBytes[21];
						ushort messageId = BitConverter.ToUInt16(recieveBytes, 24);

						//Looking at the ICMP Message Type
						switch (messageType)
						{
							// A reply counts only if its id is pending and the whole datagram is
							// 60 bytes, that is, 20 IP + 8 ICMP + 32 data.
							case ICMP_ECHO_REPLY:	//0
								//Echo Reply
								if (sentICMPMessages.Contains(messageId) && bytesRecieved == 60)
								{

									//This is the reply we have been waiting for.  First we have to  make sure that this message actually matches an existing
									// ICMP request we sent out.  We do this by Checking to see if our sendt messages has an item stored with the specific identifier and then
									// we make sure that the size of the packet matches the exact size we sent.
									//Record the time and send the response from this socket back to the process trying to send the ICMP message
									// initially.
									SentICMPMessage sentMessage = (SentICMPMessage)sentICMPMessages[messageId];
									// The time is stamped before the event is set, so Echo sees
									// the time as soon as its WaitOne returns.
									sentMessage.recieveTime = responseRecievedTime;
									sentMessage.synchronizationObject.Set();
								}	//end if we have a valid response
								else
								{
									//ID or Size of packet doesn't match.  Log an error---not a deal breaking problem.
									Console.WriteLine("Mismatach between sent message and recieved message: \n Type: {0} \nSender IP: {1}\nRecieved ID {2}\nPackage Size: {3}",
														messageType, "N/A", messageId, bytesRecieved - 20);
								}
								break;

							// TTL-expired and unreachable messages are only printed; the waiting
							// Echo call is not signalled and runs into its timeout.
							case ICMP_TTL_EXPIRE:	//11
								//TTL Expired
								Console.WriteLine("The TTL has expired.");
								break;

							case ICMP_DEST_UNREACH:	//3
								Console.WriteLine("The the host could not be reached.");
								break;

							default:	//alll other possibilities
								break;
						}//end switch
					}
					catch (SocketException)
					{
						//if the socket gets closed while we are waiting for an icmp message to be recieved then it  means the 
						// application is closing.
						break;
					}
					catch (Exception e)
					{
						//Log exceptions
						Console.WriteLine(e.Message);
					}

					//if we don't gracefully exit from here then the following finally clause gets hit and resests the reciever thread lock.
				}
			}
			catch (SocketException se)
			{
				//Log an error here about the fact that we can use raw sockets.
				Console.WriteLine(se.Message);
				// Reached when the socket cannot be created or bound, for example without
				// raw-socket rights.
				Console.WriteLine(se.ErrorCode);
			}
			finally
			{
				//cleanup sockets and threads
				recievingSocket.Close();

				//Reset the bool lock on the reciever thread
				recieverThreadLock.Reset();
			}
		}//end recieverThread


		/// <summary>
		/// Per-request record shared between Echo and the receiver; recieveTime stays at its
		/// default until a matching reply arrives.
		/// </summary>
		internal class SentICMPMessage
		{
			//tracking information about the message
			internal DateTime sentTime;
			internal DateTime recieveTime;
			internal ManualResetEvent synchronizationObject;
		}//end internal class SentICMPMessage


		/// <summary>
		/// Typed view over DictionaryBase keyed by ushort id; the indexer casts on read, so any
		/// other value type stored there fails when it is read.
		/// </summary>
		private class SentICMPMessageCollection : DictionaryBase
		{
			public SentICMPMessage this[ushort key]
			{
				get
				{
					return (SentICMPMessage)Dictionary[key];
				}
				set
				{
					Dictionary[key] = value;
				}
			}

			public ICollection Keys
			{
				get
				{
					return Dictionary.Keys;
				}
			}

			public ICollection Values
			{
				get
				{
					return Dictionary.Values;
				}
			}

			public void Add(ushort key, SentICMPMessage value)
			{
				Dictionary.Add(key, value);
			}

			public bool Contains(ushort key)
			{
				return Dictionary.Contains(key);
			}

			public void Remove(ushort key)
			{
				Dictionary.Remove(key);
			}
		}
	}//end public class Icmp
}
