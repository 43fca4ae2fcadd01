/*
 * Runs the Bluetooth RFCOMM side of NearBy. BtFileServer opens an outgoing connection, writes
 * bytes and reads framed packets, keeping one CurrentSocket that Connect replaces and that
 * WriteAsync and Disconnect use. BtSocketServer listens on a dedicated thread and gives each
 * accepted socket its own thread. Both report through redirect event handlers. A packet is a fixed
 * header (type, index, count, data length) followed by its data, read in pieces until complete.
 */
using Android.Bluetooth;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EvleNia.android
{
	public partial class NearBy : INearBy
	{
		/// <summary>
		/// 파일 송수신 서버
		/// </summary>
		public partial class BtFileServer : Java.Lang.Object {

			/// <summary>
			/// 전송을 연결
			/// </summary>
			/// <param name="btid">MAC Address</param>
			public async Task<BTCONNECTION.RESULT> Connect(string btid) 
			{
				// Allows 5000 for the connection; any result other than Success also raises
				// NEARBY_REQUIRE_BLUETOOTH with Value false, and the result is still returned to
				// the caller.
				BTCONNECTION.RESULT Result = await ConnectWithTimeout(btid, 5000);
				if (Result != BTCONNECTION.RESULT.Success) {
					OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.EV_SOURCE_SERVER, EventType = ServerEventTypes.NEARBY_REQUIRE_BLUETOOTH, Value = false });
				}
				return Result;
			}

			private async Task<BTCONNECTION.RESULT> ConnectWithTimeout(string address, double timeout) 
			{
				BTCONNECTION.RESULT Result = BTCONNECTION.RESULT.General;
				// A small state machine: Connect reuses or opens the socket, Connecting waits on
				// IsConnected, and Done or Error end the loop.
				BTCONNECTION.STATE CurrentState = BTCONNECTION.STATE.Connect;
				try 
				{
					int elapsed = 0;
					while (true) {
						switch (CurrentState) {
						case BTCONNECTION.STATE.Connect://기재확인된 장치
							CurrentSocket = GetSocketByAddress(address);
							if (CurrentSocket != null && CurrentSocket.IsConnected) {
								return BTCONNECTION.RESULT.Success;
							} else {
								// A socket left from a failed connect is closed and dropped, so the new one is kept in its place.
								if (CurrentSocket != null) DisConnect(address);
								// Error is set first, so a missing device or socket ends the loop
								// with General.
								CurrentState = BTCONNECTION.STATE.Error;
								BluetoothDevice device = Adapter.GetRemoteDevice(address);
								if (device != null) {
									CurrentSocket = device.CreateInsecureRfcommSocketToServiceRecord(BTDID);
									ConnectionProcess(CurrentSocket);

									if (CurrentSocket != null) {
										if (CurrentSocket.IsConnected) CurrentState = BTCONNECTION.STATE.Done;
										else {
											elapsed = 0;
											// ConnectAsync throws when the link fails, and the
											// catch below turns that into a result.
											await CurrentSocket.ConnectAsync();
											CurrentState = BTCONNECTION.STATE.Connecting;
										}
									}
								}
							}
							break;
						case BTCONNECTION.STATE.Connecting://IsConnected 에의해 연결된
							if (CurrentSocket.IsConnected) CurrentState = BTCONNECTION.STATE.Done;
							break;
						}
						if (CurrentState == BTCONNECTION.STATE.Done || CurrentState == BTCONNECTION.STATE.Error)
						{
							Result = CurrentState == BTCONNECTION.STATE.Done ? BTCONNECTION.RESULT.Success : BTCONNECTION.RESULT.General;
							break;
						}
						// elapsed grows by 5 on each pass, matching the 5 ms delay, so a timeout
						// of 5000 allows about 1000 passes; time spent inside ConnectAsync is not
						// counted.
						elapsed += 5;
						if (elapsed >= timeout) {
							Result = BTCONNECTION.RESULT.Timeout;
							break;
						}

						await Task.Delay(5);
					}

				} catch (System.Exception ex) {
					// The message is lowered before the two substring tests, and either match
					// reports BrokenPipe; any other error is General.
					string error = ex.Message.ToLower();
					if (error.IndexOf(Messages.s100163) >= 0) Result = BTCONNECTION.RESULT.BrokenPipe;
					else if (error.IndexOf(Messages.s100164) >= 0) Result = BTCONNECTION.RESULT.BrokenPipe;
					else Result = BTCONNECTION.RESULT.General;
				}
				return Result;
			}
		public void Disconnect(string address) {
			try {
				// Uses the current socket's own remote address and swallows any error.
				if (CurrentSocket != null) DisConnect(CurrentSocket.RemoteDevice.Address);
			} catch (System.Exception) {
			}
		}
		/// <summary>
		/// 바이트 전송
		/// </summary>
		/// <param name="bytes">전송할 바이트</param>
		/// <param name="timeout">송신시 최대 대기 시간</param>
		public async Task<bool> WriteAsync(byte[] bytes, int timeout = 100) 
		{
			//ms 경과시 작업취소 요청
			if (CurrentSocket != null && CurrentSocket.IsConnected) 
			{
				try {
					// The token cancels after timeout ms (100 by default) and covers both the
					// write and the flush; a cancelled or failed write returns false, as does a
					// missing socket.
					var token = new CancellationTokenSource(timeout).Token;
					//진행중인 작업이 취소될수 있는지 확인하고 취소신청된 경우 예외 처리
					token.ThrowIfCancellationRequested();
					//쓰기작업 Delay사용에 의해 등록된 콜백에서 비동기 태스크를 취소하도록 지시받습니다.
					await CurrentSocket.OutputStream.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false);
					//출력 비우기
					await CurrentSocket.OutputStream.FlushAsync(token);
					return true;
				} catch (System.Exception) {
				}
			}
			return false;
		}

		private void CloseCurrentSocket() {
			NearBy.CloseBT(Messages.s1138, CurrentSocket);
		}

		async Task ReceivePackets(object connection) {
			// The using disposes the socket when reading ends, whichever way the loop exits.
			using (BluetoothSocket Client = (BluetoothSocket)connection) {
				var address = Client.RemoteDevice.Address;
				Socket_StartListening(Client);
				try {
					try {
						DateTime log = DateTime.Now;
						// last_log starts ten seconds back, so the first packet raises
						// SET_CONNECTION_REFRESH at once; after that the event fires at most once
						// every 10 s.
						DateTime last_log = log.AddSeconds(-10);
						while (KeepAlive && IsListening && Client.IsConnected) {
							//클라이언트 소켓 생성
							using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
							using (timeout.Token.Register(() => NearBy.CloseBT(Messages.s1139, Client))) {
								//스트림 1바이트씩 읽기 {timeout}초 이상의 패킷은 반환하지 않음
								SyncFilePacket p = await ReadPacketAsync(Client, SYNCFILE_NB.PACKET_TIMEOUT).ConfigureAwait(false);
								try {
									// A null packet, from a bad header, oversized data or a failed
									// read, ends the loop and with it the connection.
									if (p != null && Client != null) {
										//이벤트 콜백이 등록되어 있다면
										OnSyncFileEventRedirect?.Invoke(this, new SyncFileEventArgs() { TypeOfEvent = SyncFileEventTypes.SFE_PAKCET_RECEIVED, Address = Client.RemoteDevice.Address, Packet = p });
										if (DateTime.Now > last_log) {
											log = DateTime.Now;
											last_log = log.AddSeconds(10);
											OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.EV_SOURCE_SERVER, EventType = ServerEventTypes.SET_CONNECTION_REFRESH, BTID = Client.RemoteDevice.Address });
										}
									}
									else break;
								} catch (TimeoutException) {
									break;
								}
								catch (OperationCanceledException) { 
									break;
								}
								catch (System.Exception) {
									break;
								}
								finally {
									p = null;
								}
							}
						}
					} catch (System.Exception) {
						OnSyncFileEventRedirect?.Invoke(this, new SyncFileEventArgs() { TypeOfEvent = SyncFileEventTypes.SFT_NB_RECEIVE_PROTOCOL_ERROR, Address = address, Packet = null });
					}
				} finally {
					// Runs on every exit, so the listening state for this address is cleared.
					Socket_StopListening(address);
				}
			}
		}

		async Task<SyncFilePacket> ReadPacketAsync(BluetoothSocket socket, int timeout) {
			SyncFilePacket packet = new SyncFilePacket();
			int read = 0;
			int size = 0;
			// The header is read as byte 0 type, bytes 1-8 Index (Int64), 9-12 Count and 13-16
			// DataLength, so it spans at least 17 bytes; BitConverter uses the device's byte
			// order.
			byte[] header = new byte[SyncFilePacket.HEADER_LENGTH];
			try {
				// Every read gets a fresh token of timeout ms, so the limit applies to each read,
				// not to the whole packet.
				read = await socket.InputStream.ReadAsync(header, 0, SyncFilePacket.HEADER_LENGTH, new CancellationTokenSource(timeout).Token);
				// A stream may hand the header over in pieces: read on to its end.
				while (read > 0 && read < SyncFilePacket.HEADER_LENGTH) {
					size = await socket.InputStream.ReadAsync(header, read, SyncFilePacket.HEADER_LENGTH - read, new CancellationTokenSource(timeout).Token);
					if (size <= 0) break;
					read += size;
				}
				if (read <= 0 || read != SyncFilePacket.HEADER_LENGTH) {
					packet = null;
				} else {
					packet.Type = (SyncFilePacketType)header[0];
					if (packet.Type == SyncFilePacketType.UNKNOWN) {
						packet = null;
					} else {
						packet.Index = BitConverter.ToInt64(header, 1);
						packet.Count = BitConverter.ToInt32(header, 9);
						packet.DataLength = BitConverter.ToInt32(header, 13);
						if (packet.DataLength > 0) {
							// With the SYNC_FILE_PARAMETER defaults, the limit is 4096 + 1024 =
							// 5120 bytes; a larger length is rejected before any buffer is
							// allocated.
							if (packet.DataLength > SYNCFILE_NB.PACKET_SIZE + SYNCFILE_NB.PACKET_SIZE_ADD) {
								packet = null;
							} else {
								int offset = 0;
								packet.Data = new byte[packet.DataLength];
								while (offset < packet.DataLength) {
									// Reads at most PACKET_SIZE per call: for 5000 bytes and a
									// size of 4096, the first read asks for 4096 and the next for
									// 904, and short reads just loop.
									size = Math.Min(packet.DataLength - offset, SYNCFILE_NB.PACKET_SIZE);
									read = await socket.InputStream.ReadAsync(packet.Data, offset, size, new CancellationTokenSource(timeout).Token);
									if (read <= 0) {
										packet = null;
										break;
									}
									offset += read;
								}
							}
						}
					}
				}
			} catch (System.Exception) {
				// Cancellation and stream errors end up here and give null, as a malformed packet
				// does.
				packet = null;
			}
			return packet;
		}
		}

		/// <summary>
		/// 통신 최종 수신 서버
		/// </summary>

		public partial class BtSocketServer : Java.Lang.Object, IDisposable
		{
			BluetoothAdapter Adapter;
			private BluetoothServerSocket ServerSocket { get; set; }
			private bool KeepAlive { get; set; }
			/// <summary>
			/// Accepted sockets, guarded by a lock because the accept thread adds to them while
			/// Stop closes and clears them.
			/// </summary>
			List<BluetoothSocket> Sockets = new List<BluetoothSocket>();
			Thread ServerThread;
			SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
			Java.Util.UUID BTSID = Java.Util.UUID.FromString(Xing.BTSID);
			private BTCONNECTION CurrentConnection = new BTCONNECTION();
			internal List<BTCONNECTION> Connections = new List<BTCONNECTION>();
			private object cnxLock = new object();

			EventHandler<ServerEventArgs> OnServerEventRedirect;
			EventHandler<SocketEventArgs> OnSocketEventRedirect;
			public BtSocketServer(BluetoothAdapter adapter, EventHandler<ServerEventArgs> onServerEventRedirect, EventHandler<SocketEventArgs> onSocketEventRedirect) {
				Adapter = adapter;
				OnServerEventRedirect = onServerEventRedirect;
				OnSocketEventRedirect = onSocketEventRedirect;
			}
			/// <summary>
			/// Only drops the handlers, so nothing is raised after disposal; it does not stop the
			/// server.
			/// </summary>
			public void Dispose() {
				OnServerEventRedirect = null;
				OnSocketEventRedirect = null;
			}

			bool IsStarted;
			/// <summary>
			/// Returns false when the server is already started or when the thread cannot be
			/// created; the listening itself runs in ThreadProc.
			/// </summary>
			public bool Start() {
				if (!IsStarted) {
					IsStarted = true;
					KeepAlive = true;
					try {
						ServerThread = new Thread(ThreadProc);
						ServerThread.Name = Messages.s11350;
						ServerThread.Start();

						IsStarted = true;
						return true;
					} catch (System.Exception) {
						IsStarted = false;
						if (KeepAlive) {
							OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.EV_SOURCE_SERVER, EventType = ServerEventTypes.SET_CONNECTION_IS_WORKING, Value = false });
						}
					}
				}
				return false;
			}
			public void Stop() {
				if (IsStarted) {
					IsStarted = false;
					// KeepAlive goes false before the sockets close, so the Accept failure that
					// follows ends ThreadProc without raising SET_CONNECTION_IS_WORKING.
					KeepAlive = false;
					try {
						lock (Sockets) {
							foreach (var socket in Sockets) {
								NearBy.CloseBT(Messages.s1135, socket);

							}
							Sockets.Clear();
						}
						NearBy.CloseBTSocket(ServerSocket);
					} catch (System.Exception) {

					}
				}
			}

			void ThreadProc() {
				try {
					ServerSocket = Adapter.ListenUsingInsecureRfcommWithServiceRecord(Messages.s1136, Java.Util.UUID.FromString(Xing.BTSID));

					while (KeepAlive) {

						try {
							//클라이언트 요청 대기
							var client = ServerSocket.Accept(); 

							// Each accepted client is recorded for Stop and served by WriteClient
							// on its own thread, named after the remote address.
							if (client != null) {
								lock (Sockets) Sockets.Add(client);
								Thread thread = new Thread(new ParameterizedThreadStart(WriteClient));
								thread.Name = Messages.s1137 + client.RemoteDevice.Address;
								thread.Start(client);
							}
						} catch {
							// Accept fails for good once the server socket is closed or the adapter is off.
							if (KeepAlive) OnServerEventRedirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.EV_SOURCE_SERVER, EventType = ServerEventTypes.SET_CONNECTION_IS_WORKING, Value = false });
							break;
						}
					}
				} catch (System.Exception) {
				}
			}

			BluetoothSocket ConnectSocket(BluetoothDevice device)
			{
				// On Android 10 and later, the socket comes from a method looked up by reflection
				// and called with the service UUID; if that lookup or call fails, or on older
				// versions, the insecure RFCOMM socket is used.
				if (DeviceInfo.Version.Major >= 10) {
					try {
						var method = device.Class.GetMethod(Messages.s1140, new[] { BTSID.Class });
						return (BluetoothSocket)method.Invoke(device, BTSID);
					} catch { }
				}
				return device.CreateInsecureRfcommSocketToServiceRecord(BTSID);
			}
		}
	}
}
