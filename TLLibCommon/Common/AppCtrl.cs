/*
 * Keeps one instance per application and per user, and connects the instances to each other over
 * .NET Remoting IPC. A named system semaphore, whose name comes from AppID, tells whether another
 * process already holds the name. A process whose IsServer is true can publish an object with
 * RegisterChannel(MarshalByRefObject). Another process of the same user can then get a proxy to it
 * with RegisterChannel(Type), because both sides build the port name and object URI from AppID and
 * the type name. Failures are logged, stored in Error.Exception and returned as false or null.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.Common
{
	/// <summary>
	/// 多重起動を防止する為のクラスです。
	/// </summary>
	public class AppCtrl
	{

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="appid">アプリケーションに一意に割り当てられるID</param>
		public AppCtrl(string appid)
		{
			// The ID is joined with the current Windows user name, e.g. "App1" and user "user1"
			// give "App1-user1". The same string names the semaphore and the IPC port, so each
			// user gets a separate instance and channel.
			AppID = string.Format("{0}-{1}", appid, Environment.UserName);
		}

		/// <summary>
		/// プロセスが生成された時点で起動しているかを判定します。
		/// </summary>
		public bool IsServer
		{
			get
			{
				try
				{
					// The semaphore is created or opened only on the first read and kept in the
					// field. Later reads return the cached IsNewCreated, and holding the handle
					// keeps the named object alive for other processes to find.
					if (Semaphore == null)
					{
						Semaphore = new Semaphore(1, 1, AppID, out IsNewCreated);
					}
					return IsNewCreated;
				}
				catch (Exception ex)
				{
					Log.WriteLine(ex);
					Error.Exception = ex;
					return false;
				}
			}
		}

		/// <summary>
		/// プロセスが生成された時点で起動しているかを判定します。
		/// 判定時にセマフォは生成しません。
		/// </summary>
		public bool IsCreated
		{
			get
			{
				try
				{
					// The semaphore is opened and released at once, so this check never claims the
					// slot. IsNewCreated, which IsServer returns, is left as it is.
					using (new Semaphore(1, 1, AppID, out bool creatednew))
					{
						// creatednew is false when some other handle already keeps the named
						// semaphore alive.
						return creatednew == false;
					}
				}
				catch(Exception ex)
				{
					Log.WriteLine(ex);
					Error.Exception = ex;
					return false;
				}
			}
		}

		/// <summary>
		/// 他プロセスとの通信に使用するチャンネルを登録します。
		/// </summary>
		/// <param name="remoteobj">リモートオブジェクト</param>
		/// <returns>成功ならTrue</returns>
		public bool RegisterChannel(MarshalByRefObject remoteobj)
		{
			try
			{
				//■チャンネルの登録
				IDictionary props = new Hashtable();
				props.Add("portName", AppID);
				props.Add("authorizedGroup", "Users");//システムサービスからは"Users"
				Channel = new IpcServerChannel(props, null);
				ChannelServices.RegisterChannel(Channel, Channel is ISecurableChannel);
				//■登録したチャンネルで使用するオブジェクトの登録
				return RemotingServices.Marshal(remoteobj, remoteobj.GetType().ToString(), remoteobj.GetType()) != null;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex);
				Error.Exception = ex;
				return false;
			}
		}

		/// <summary>
		/// 他プロセスとの通信に使用するチャンネルを登録します。
		/// </summary>
		/// <param name="type">リモートオブジェクトの型</param>
		/// <returns>取得したリモートオブジェクト</returns>
		public MarshalByRefObject RegisterChannel(Type type)
		{
			try
			{
				//■チャンネルの登録
				Channel = new IpcClientChannel();
				ChannelServices.RegisterChannel(Channel, Channel is ISecurableChannel);
				MarshalByRefObject remoteobj = null;
				// Up to 300 attempts are made, with Utility.Sleep(100) after each attempt that
				// leaves remoteobj null. Exceptions are logged and retried, and null comes back if
				// every attempt fails.
				for (int i = 0; i < 300 && remoteobj == null; i++)
				{
					try
					{
						remoteobj = Activator.GetObject(type, string.Format("ipc://{0}/{1}", AppID, type.ToString())) as MarshalByRefObject;
					}
					catch (Exception ex)
					{
						Log.WriteLine(ex.ToString());
						Error.Exception = ex;
					}
					finally
					{
						if (remoteobj == null)
						{
							Utility.Sleep(100);
						}
					}
				}
				return remoteobj;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex);
				Error.Exception = ex;
				return null;
			}
		}

		/// <summary>
		/// 他プロセスとの通信に使用するチャンネルを破棄します。
		/// </summary>
		public void UnregisterChannel()
		{
			try
			{
				//■チャンネルの破棄
				if (Channel != null && Channel is IpcClientChannel)
				{
					ChannelServices.UnregisterChannel(Channel);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex);
				Error.Exception = ex;
			}
		}

		/// <summary>
		/// Held for the lifetime of this object so that the named semaphore stays open.
		/// </summary>
		private Semaphore Semaphore = null;
		private IChannel Channel = null;
		private readonly string AppID = string.Empty;
		/// <summary>
		/// Result of the first semaphore creation in IsServer; it stays false until IsServer is
		/// read.
		/// </summary>
		private bool IsNewCreated = false;
	}

}
