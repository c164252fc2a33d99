/*
 * Holds the fixed web addresses the game opens or queries as string constants: support, policy and
 * information pages, maintenance text, store pages, a download sign-up page, and the status
 * endpoints for the review and beta checks.
 */
using UnityEngine;



public class StaticPageManager
{
  public const string STAT_DOMAIN = "www.gamesite.example";

  public const string SUPPORT_URL                 = "http://www.gamesite.example/question/question.html";
  public const string GACHA_PROVIDE_PERCENTAGE_URL= "http://www.gamesite.example/gacharatio/gacharatio.html";
  public const string ASCT_URL                    = "http://www.gamesite.example/marketpolicy/market.html";
  public const string TERMS_OF_USE_PAGE_URL       = "http://www.gamesite.example/usepolicy/usepolicy.html";

  // アプリ内
  public const string NOTICE_URL                  = "http://www.gamesite.example/information/information.html";

  // 起動時レビュー判定
  public const string REVIEW_CHECK_SERVER_URL     = "http://" + STAT_DOMAIN + "/status/review";

  // メンテナンス情報
  public const string MAINTENANCE_MESSAGE_URL     = "http://www.gamesite.example/maintenance/maintenance.html";

  // ベータ期間中／後 かどうかをホストするサーバから受信する
  public const string BETA_CHECK_SERVER_URL       = "http://" + STAT_DOMAIN + "/status/beta";

  // レビューを受けるAppleのApp
  public const string APP_STORE_APP_URL           = "http://itunes.apple.com/app/idAPP_STORE_ID?mt=8";

  // AppのレビューページのURL
  public const string APP_STORE_REVIEW_URL        = "http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=APP_STORE_ID&mt=8&type=Purple+Software";

  /// <summary>
  /// This is the only constant here that uses https.
  /// </summary>
  public const string GOOGLE_PLAY_APP_URL        = "https://play.google.com/store/apps/details?id=com.example.game&hl=ja";

  // ベータ版アプリのダウンロード申込ページ
  public const string BETA_APPLY_DOWNLOAD_URL     = "http://app-adforce.jp/ad/p/r?_site=SITE_ID&_article=ARTICLE_ID&_link=LINK_ID&_image=IMAGE_ID";
}
