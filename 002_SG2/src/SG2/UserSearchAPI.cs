#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// ユーザーを検索
	/// </summary>
	public class UserSearchAPI : ClientAPI<UserSearchRequest, UserSearchResponse>
	{
		/// <summary>
		/// レスポンスデータ
		/// </summary>
		protected UserSearchResponse	_response;

		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserSearchRequest	_request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public UserSearchAPI(UserSearchRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// ユーザー検索response 
		/// </summary>
		public UserSearchResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			// The search result lives only in Response and is never merged into user data. After
			// an error Response keeps its previous value.
			_CallAPI("users/search", _request, delegate(APICall<UserSearchRequest, UserSearchResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// レスポンスオブジェクトを取得する
					_response = apiCall.Response;
				}

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.UserSearchAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}
	}
}
