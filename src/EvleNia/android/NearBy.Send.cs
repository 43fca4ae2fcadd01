/*
 * Sends byte payloads to a nearby peer identified by a user id and an address. SendAsync wraps the
 * payload in a PACKET, connects through NBClient and writes the packet data in chunks, with a
 * semaphore letting only one send run at a time.
 */
using Android.Provider;
using Java.Net;
using Org.W3c.Dom;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Android.Content.ClipData;

using static Xamarin.Essentials.Permissions;


namespace EvleNia.android
{
	public partial class NearBy : INearBy
	{

		async Task<bool> sendServerAsync(string address, PT packetType, byte[] json)
		{
			// Returns false instead of throwing when BTClient is null.
			return BTClient is not null ? await BTClient?.WriteBTSocketAsync(address, packetType, json) : false;
		}
		async Task sendStreamAsync(string address, byte[] bytes)
		{
			// Without a stream, nothing is written and no error is raised.
			if (hasBTStream)
				await NBServer.BTStream.WriteStream(address, bytes);
		}

		public async Task<bool> SendAsync(string userid, string address, PT packetType, byte[] json)
		{
			if (String.IsNullOrEmpty(userid) || String.IsNullOrEmpty(address))
			{
				return false;
			}
			var sent = false;
			try
			{
				// If the wait throws, the method returns without releasing the semaphore, because
				// it never acquired it.
				await semaphore.WaitAsync();
			}
			catch
			{
				return false;
			}

			var dataToSend = new PACKET
			{
				Address = address,
				Type = packetType,
				Content = json
			};
			dataToSend.Length  = json != null ? json.Length : 0;

			try
			{
				if (await NBClient.Connect(userid, address))
				{
					// Write Stream
					var buffer = dataToSend.Data;
					var length = buffer.Length;
					var start = 0;
					while (length > 0)
					{
						// For example, a 70000-byte buffer goes out as 30000, 30000 and 10000
						// bytes.
						var count = length > 30000 ? 30000 : length;
						var data = dataToSend.Chunk(buffer, start, count);

						if (await NBClient.Write(dataToSend.Address, data))
						{
							// True while every chunk so far is written; a later failure sets it
							// back to false, so a truncated packet is not reported as sent.
							sent = true;
							length -= count;
							start += count;

						}
						else
						{
							sent = false;
							break;
						}

					}
				}
			}
			catch (Exception) { }
			finally
			{
				dataToSend = null;
				// Released in finally so that a connect or write failure still frees the next
				// sender.
				semaphore.Release();
			}
			return sent;
		}
	}
}
