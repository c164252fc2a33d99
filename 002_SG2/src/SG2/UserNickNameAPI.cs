#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: プロフィール情報の登録または更新
	/// </summary>
	public class UserNickNameAPI : ClientAPI<UserNickNameRequest, UserNickNameResponse>
	{
		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserNickNameRequest	_request;

		/// <summary>
		/// レスポンスデータ
		/// </summary>
		protected UserNickNameResponse	_response;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public UserNickNameAPI(UserNickNameRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// レスポンスデータ
		/// </summary>
		public UserNickNameResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			// On success the reply is stored and its profile merged. e then holds the server error
			// or the merge failure, and OnFinished always receives it.
			_CallAPI("users/nickname", _request, delegate(APICall<UserNickNameRequest, UserNickNameResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// レスポンスオブジェクトを取得する
					_response = apiCall.Response;

					// ユーザーデータを更新する
					e = User.UpdateData
					(
						delegate(UserData prevData, UserData curData, uint now)
						{
							// プロフィール情報を解析する
							return ReadUserData(_response, curData, now);
						}
					);
				}

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.UserNickNameAPI: " + e);
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}

		/// <summary>
		/// レスポンスデータを、ユーザーデータに結合する
		/// </summary>
		/// <param name="response">レスポンスデータ</param>
		/// <param name="curData">アクセス対象のユーザーデータ</param>
		/// <param name="now">現在時刻の取得</param>
		/// <returns>成功したかどうかを返す</returns>
		public static bool ReadUserData(UserNickNameResponse response, UserData curData, uint now)
		{
			// Only the profile is merged. Its result decides whether UpdateData reports an error.
			return curData.ReadProfile(response.profile, now);
		}
	}
}
