/*
 * Runs every web request as a coroutine on one scene-wide instance and reports each result through
 * callbacks. A request is wrapped in a ConnectionData record that joins m_arrConnections when it
 * starts. Update fails any record older than its Timeout, and ConnectionData.Finished removes the
 * record before calling back, so whichever of timeout and completion comes second is ignored. The
 * public Get/Post methods only start a coroutine, which waits on a WWW request and passes a WWW,
 * texture, text or null to Finished. The storage variants also read bundled resources and a cache
 * under persistentDataPath, and write downloads into that cache.
 */
#define DEBUGMODE
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using System.Security.Cryptography;


public class ConnectionManager:MonoBehaviour{
	
	/// <summary>
	/// Tracks one pending request: its URL for logging, its start time and timeout for Update, its
	/// list position, and the callbacks that Finished chooses between.
	/// </summary>
	class ConnectionData{
		public string Url;
		/// <summary>
		/// Seconds after Started before Update fails the request; nothing shown here changes it, so
		/// every request gets 6 seconds.
		/// </summary>
		public int Timeout = s_nDefaultTimeout;
		/// <summary>
		/// Position in m_arrConnections, kept current by Add and Remove and used as the label of
		/// the record's on-screen debug line.
		/// </summary>
		public int Index;
		public DateTime Started;
		public DownloadFileCallback FileCallback;
		public DownloadReturnCallback Callback;
		public DownloadCallback DownloadCallback;
		public Util.GenericCallback ReturnCallback;

		public ConnectionData(string _url):base(){
			DebugManager.Print("ConnectionData::ConnectionData()", _url);
			Url = _url;
			Started = DateTime.Now;
		}

		public override string ToString (){
			return "CONNDATA("+Url+", "+Timeout+", "+Started+")";
		}

		/// <summary>
		/// Delivers the result once. The Active check makes a second call return without calling
		/// anything, for example a request completing after Update already timed it out. Remove
		/// runs before the callbacks. The number of args picks the branch; Finished(null) passes a
		/// null array and lands in the first branch.
		/// </summary>
		public void Finished(params object[] args){

			DebugManager.Print("ConnectionData::Finished()", args);


			if(!GetInstance().Active(this))return;
			GetInstance().Remove(this);
			
			// Failure or timeout: each set callback gets null. Callback receives ReturnCallback to
			// invoke itself, so ReturnCallback is cleared afterwards and is called directly only
			// when there is no Callback, as in GetTexturesFromZip.
			if(args == null || args.Length == 0){
				if(Callback != null){
					Callback(null, ReturnCallback);
					ReturnCallback = null;
				}
				if(FileCallback != null)
					FileCallback(null);
				if(DownloadCallback != null)
					DownloadCallback(null);

				if(ReturnCallback != null)
					ReturnCallback();
			}
			else if(args.Length == 1){
				// One result (a WWW, Texture2D or string) goes to each set callback. Where a
				// delegate needs a WWW it is cast, which gives null for a texture or text.
				// ReturnCallback is not called in this branch.
				if(Callback != null)
					Callback(args[0] as WWW, ReturnCallback);
				if(FileCallback != null)
					FileCallback(args[0]);
				if(DownloadCallback != null)
					DownloadCallback(args[0] as WWW);
			}
			else{
				// Two or more args, as sent by the GetFile overload with a return callback: only
				// Callback is called, with args[1] as its callback. Finished(null, cb) therefore
				// becomes Callback(null, cb).
				if(Callback != null)
					Callback(args[0] as WWW, args[1] as Util.GenericCallback);
			}

			DebugManager.Print("ConnectionData::Finished()6", args);
		}
	}

	private static int s_nDefaultTimeout = 6;
	private static int s_nDefaultRecheckTimeout = 600;

	static ConnectionManager instance;
	/// <summary>
	/// Requests started and not yet finished, in start order; Add and Remove keep each record's
	/// Index equal to its position.
	/// </summary>
	List<ConnectionData> m_arrConnections;

	static bool m_bHadConnection;
	static int m_nTimer;



	public ConnectionManager () : base() { }

	public static ConnectionManager GetInstance(){
		return instance;
	}
	
	void Awake(){
		
		DebugManager.Print("ConnectionManager::Awake()");
		// A second ConnectionManager destroys only its own component, so the first instance stays
		// the one GetInstance returns.
		if(instance != null){
			DestroyImmediate(this);
			return;
		}
		instance = this;
		m_arrConnections = new List<ConnectionData>();

		m_bHadConnection = HasConnection();
		
	}


	/// <summary>
	/// Each frame, fails requests that have run longer than their Timeout by calling Finished(),
	/// and shows each pending URL as a debug line labelled by position. Expired records are
	/// collected first because Finished removes them from the list being iterated. With Timeout 6,
	/// a request started 6.5 seconds ago is failed.
	/// </summary>
	public void Update(){
		m_nTimer--;

		if(m_arrConnections.Count == 0) return;
		int i = 0;
		List<ConnectionData> timeouted = new List<ConnectionData>();
		foreach( ConnectionData data in m_arrConnections){
			DebugManager.GetInstance().StaticPrint(i+"", data.Url);
			if (( DateTime.Now - data.Started ).TotalSeconds > data.Timeout) {
				DebugManager.Print("ConnectionManager::Update()", "TIMEOUT", data);
				timeouted.Add(data);
			}
			i++;
		}
		foreach(ConnectionData data in timeouted){
			data.Finished();
		}

	}

	private bool Active(ConnectionData data){
		return m_arrConnections.Contains(data);
	}
	
	/// <summary>
	/// Appends the record and stores its position: with two records pending, the third gets Index
	/// 2.
	/// </summary>
	private void Add(ConnectionData data){
		m_arrConnections.Add(data);
		data.Index = m_arrConnections.Count-1;
	}
	
	/// <summary>
	/// Clears the record's debug line, then renumbers the rest so Index matches list position:
	/// removing Index 0 of three shifts the others to 0 and 1.
	/// </summary>
	private void Remove(ConnectionData data){
		DebugManager.GetInstance().StaticPrint(data.Index+"", null);
		m_arrConnections.Remove(data);
		for(int i=0; i<m_arrConnections.Count; i++){
			m_arrConnections[i].Index = i;
		}
	}


	public void PostForm(string url, byte[] payload, string fieldName, string fileName, string mime, DownloadCallback callback){
		StartCoroutine(PostFormCoroutine(url, payload, fieldName, fileName, mime, callback));
	}

	/// <summary>
	/// Sends payload as one file field of a multipart form and hands the WWW to the
	/// DownloadCallback, or null on error or timeout.
	/// </summary>
	IEnumerator PostFormCoroutine(string url, byte[] payload, string fieldName, string fileName, string mime, DownloadCallback callback){
		
		DebugManager.Print("ConnectionManager::PostForm()", "STARTED", url, callback);
		
		ConnectionData data = new ConnectionData(url);
		data.DownloadCallback = callback;
		Add(data);


		WWWForm form = new WWWForm();
		form.AddBinaryData(fieldName, payload, fileName, mime);
		
		WWW webRequest = new WWW(url, form);
		
		yield return webRequest;
		if(webRequest.error != string.Empty && webRequest.error != null){
			DebugManager.Print("ConnectionManager::PostForm()", "ERROR", data);
			data.Finished(null);
			yield break;
		}

		DebugManager.Print("ConnectionManager::PostForm()", "SUCCESS", data);
		data.Finished(webRequest);
		
	}

	public void GetFile(string url, DownloadReturnCallback callback, Util.GenericCallback returnCallback){
		StartCoroutine(GetFileCoroutine(url, callback, returnCallback));
	}


	/// <summary>
	/// The return callback is stored on the record and also passed as a second argument, so a
	/// completed request takes Finished's two-argument branch; on timeout the stored copy is used
	/// instead.
	/// </summary>
	IEnumerator GetFileCoroutine(string url, DownloadReturnCallback callback, Util.GenericCallback returnCallback){
		
		DebugManager.Print("ConnectionManager::GetFile()", "STARTED", url, callback);
		
		ConnectionData data = new ConnectionData(url);
		data.Callback = callback;
		data.ReturnCallback = returnCallback;

		Add(data);
		
		WWW webRequest = new WWW(url);

		yield return webRequest;
		if(webRequest.error != string.Empty && webRequest.error != null){
			DebugManager.Print("ConnectionManager::GetFile()", "ERROR", data);
			data.Finished(null, returnCallback);
			yield break;
		}
		
		DebugManager.Print("ConnectionManager::GetFile()", "SUCCESS", data);
		data.Finished(webRequest, returnCallback);
		
	}

	/// <summary>
	/// With no network reachable, the callback gets null at once and no request or record is
	/// created.
	/// </summary>
	public void GetFile(string url, DownloadCallback callback){
		if(!HasConnection()){
			if(callback != null)
				callback(null);
			return;
		}
		StartCoroutine(GetFileCoroutine(url, callback));
	}


	IEnumerator GetFileCoroutine(string url, DownloadCallback callback){

		DebugManager.Print("ConnectionManager::GetFile()", "STARTED", url, callback);
		
		ConnectionData data = new ConnectionData(url);
		data.DownloadCallback = callback;
		Add(data);
		
		WWW webRequest = new WWW(url);
		
		yield return webRequest;
		if(webRequest.error != string.Empty && webRequest.error != null){
			DebugManager.Print("ConnectionManager::GetFile()", "ERROR", data);
			data.Finished(null);
			yield break;
		}
		
		DebugManager.Print("ConnectionManager::GetFile()", "SUCCESS", data);
		data.Finished(webRequest);
		

	
	}

	public void GetTexturesFromZip(string url, Dictionary<string, Texture2D> textures, Util.GenericCallback callback){
		StartCoroutine(GetTexturesFromZipCoroutine(url, textures, callback));
	}
	
	
	/// <summary>
	/// Downloads a zip archive, decodes each entry as an image into a Texture2D, and adds it to the
	/// caller's dictionary under the entry name. Completion is then signalled through the callback
	/// held as ReturnCallback. Dictionary.Add throws if a name is already present.
	/// </summary>
	IEnumerator GetTexturesFromZipCoroutine(string url, Dictionary<string, Texture2D> textures, Util.GenericCallback callback){
		
		
		DebugManager.Print("ConnectionManager::GetTexturesFromZip()", url, callback);


		ConnectionData data = new ConnectionData(url);
		data.ReturnCallback = callback;
		

		Add(data);
		
		WWW webRequest = new WWW(url);
		
		yield return webRequest;
		if(webRequest.error != string.Empty && webRequest.error != null){
			data.Finished();
			yield break;
		}
		ZipConstants.DefaultCodePage = 0;
		 byte[] zippedBytes = webRequest.bytes;
		MemoryStream stream = new MemoryStream(zippedBytes);
		stream.Seek(0, SeekOrigin.Begin);
		ZipFile file = new ZipFile(stream);
		
		foreach (ZipEntry entry in file){
			Stream readStream = file.GetInputStream(entry);
			// The buffer is sized to the entry's uncompressed size, and ReadFully fills all of it
			// from the entry stream.
			byte[] readBytes = new byte[entry.Size];
			ICSharpCode.SharpZipLib.Core.StreamUtils.ReadFully(readStream, readBytes);
			
			// The 4x4 size is only a starting size; LoadImage resizes the texture to the decoded
			// image.
			Texture2D texture = new Texture2D(4,4);
			texture.LoadImage(readBytes);
			
			textures.Add(entry.Name, texture);
		}
		if(callback != null)
			data.Finished();
	}

	public static bool CheckConnectionWithPopup (){
		DebugManager.Print("ConnectionManager::CheckConnectionWithPopup()");
		
		bool res = HasConnection();
		if(!res){
			return false;
		}
		
		return true;
	}
	
	
	/// <summary>
	/// True when any network is reachable; this does not test whether a particular server answers.
	/// </summary>
	public static bool HasConnection () {
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	public void GetTextureWithStorage(string serverPath, string folder, string fileName, string extension, DownloadFileCallback callback){
		StartCoroutine(GetTextureWithStorageCoroutine(serverPath, folder, fileName, extension, callback));
	}
	
	IEnumerator GetTextureWithStorageCoroutine(string serverPath, string folder, string fileName, string extension, DownloadFileCallback callback){
		
		DebugManager.Print("ConnectionManager::GetTextureWithStorage()", serverPath, folder, fileName, extension);
		

		ConnectionData data = new ConnectionData(folder+fileName+extension);
		data.FileCallback = callback;
		Add(data);


		string localPath = fileName;
		string webPath = serverPath+"/"+fileName+extension;
		// folder is joined to fileName with no separator, so it must end with "/" or be empty.
		// With folder "icons/", fileName "star" and extension ".png", docPath is
		// persistentDataPath+"/Resources/icons/star.png" and the server path is
		// serverPath+"/star.png".
		string docPath = Application.persistentDataPath+"/Resources/"+folder+fileName+extension;
		
		
		// Resources paths are given without an extension, which is why fileName alone is used
		// here.
		Texture2D texture = Resources.Load<Texture2D>(localPath);
		
		
		DebugManager.Print("ConnectionManager::GetTextureWithStorage()", "STARTED", localPath);
		

		if(texture != null){
			DebugManager.Print("ConnectionManager::GetTextureWithStorage()", "SUCCESS", localPath);
			data.Url = localPath;

			data.Finished(texture);
			yield break;
		}
		
		if(File.Exists(localPath)){	
			webPath = "file:///"+localPath;
		}
		else if(File.Exists(docPath)){
			webPath = "file:///"+docPath;
		}

		DebugManager.Print("ConnectionManager::GetTextureWithStorage()", webPath);
		data.Url = webPath;


		WWW webRequest = new WWW(webPath);
		
		
		yield return webRequest;
		if(webRequest.error != string.Empty && webRequest.error != null){
			data.Finished(null);
			DebugManager.Print("ConnectionManager::GetTextureWithStorage()", "ERROR", webRequest.url);
			yield break;
		}
		
		// Cuts docPath at its last slash to get the folder to create; in the example above that is
		// persistentDataPath+"/Resources/icons".
		string directory = docPath;
		directory = directory.Substring(0,directory.LastIndexOf("/"));

		if(!Directory.Exists(directory)){
			Directory.CreateDirectory(directory);
		}
		
		// The raw bytes are written before decoding, so the cache is filled even when they do not
		// decode to a texture.
		File.WriteAllBytes(docPath, webRequest.bytes);
		
		texture = webRequest.texture;
		if(texture != null){
			DebugManager.Print("ConnectionManager::GetTextureWithStorage()", "SUCCESS", localPath);
			data.Finished(texture);
		}
		else{
			DebugManager.Print("ConnectionManager::GetTextureWithStorage()", "ERROR", localPath);
			data.Finished(null);
		}


	}

	public void GetTextWithStorage(string serverPath, string folder, string fileName, string extension, DownloadFileCallback callback){
		StartCoroutine(GetTextWithStorageCoroutine(serverPath, folder, fileName, extension, callback));
	}

	/// <summary>
	/// Unlike the texture variant, the server comes first and local copies are fallbacks. On a
	/// request error it tries a Resources TextAsset, then the file at fileName, then the docPath
	/// cache. If none of these exists, webPath still holds the server URL and the same request is
	/// made again. Any successful response, local or remote, is written to docPath and its text
	/// returned.
	/// </summary>
	IEnumerator GetTextWithStorageCoroutine(string serverPath, string folder, string fileName, string extension, DownloadFileCallback callback){

		DebugManager.Print("ConnectionManager::GetTextWithStorage()", serverPath, folder, fileName, extension);
		
		ConnectionData data = new ConnectionData(folder+fileName+extension);
		data.FileCallback = callback;
		Add(data);


		string localPath = fileName;
		string webPath = serverPath+"/"+fileName+extension;
		string text = null;
		
		string docPath = Application.persistentDataPath+"/Resources/"+folder+fileName+extension;

		DebugManager.Print("ConnectionManager::GetTextWithStorage()", webPath);
		data.Url = webPath;

		WWW webRequest = new WWW(webPath);

		yield return webRequest;
		if(webRequest.error != string.Empty && webRequest.error != null){
			DebugManager.Print("ConnectionManager::GetTextWithStorage()", "ERROR", webRequest.url);
			text = null;
			// When the asset is missing, Resources.Load returns null and reading .text throws; the
			// empty catch leaves text null.
			try{
				text = ((TextAsset)Resources.Load(localPath, typeof(TextAsset))).text;
			}
			catch{}
			
			DebugManager.Print("ConnectionManager::GetTextWithStorage()", "STARTED", localPath);
			if(text != null){
				DebugManager.Print("ConnectionManager::GetTextWithStorage()", "SUCCESS", localPath);
				data.Url = localPath;
				data.Finished(text);
				yield break;
			}

			if(File.Exists(localPath)){	
				webPath = "file:///"+localPath;
			}
			else if(File.Exists(docPath)){
				webPath = "file:///"+docPath;
			}

			data.Url = webPath;
			
			webRequest = new WWW(webPath);
			
			yield return webRequest;
			if(webRequest.error != string.Empty && webRequest.error != null){
				DebugManager.Print("ConnectionManager::GetTextWithStorage()", "ERROR", webRequest.url);
				data.Finished(null);
				yield break;
			}
		}

		string directory = docPath;
		directory = directory.Substring(0,directory.LastIndexOf("/"));

		if(!Directory.Exists(directory)){
			Directory.CreateDirectory(directory);
		}
		
		File.WriteAllBytes(docPath, webRequest.bytes);
		
		// This string is what FileCallback receives through Finished's one-argument branch.
		text = webRequest.text;
		if(text != null){
			DebugManager.Print("ConnectionManager::GetTextWithStorage()", "SUCCESS", localPath);
			data.Finished(text);
		}
		else{
			DebugManager.Print("ConnectionManager::GetTextWithStorage()", "ERROR", localPath);
			data.Finished(null);
		}

	
	}	

	/// <summary>
	/// DownloadCallback gets the WWW or null. DownloadFileCallback gets a Texture2D, a string or
	/// null. DownloadReturnCallback also gets a callback to invoke once it is done.
	/// </summary>
	public delegate void DownloadCallback(WWW webRequest);
	public delegate void DownloadFileCallback(object file);
	public delegate void DownloadReturnCallback(WWW webRequest, Util.GenericCallback callback);
	
}
