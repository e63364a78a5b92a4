/*
 * Listener classes that the ByteDance.Union SDK calls back for downloads, rewarded video, banners
 * and express ads, each holding the AdManager it was built with. Only the rewarded-video pair
 * drives AdManager: RewardVideoAdListener stores a loaded ad, attaches a
 * RewardAdInteractionListener and calls OnRewardVideoLoad, and sends load errors to OnRewardError.
 * The interaction listener reports a completed video as true and a playback error as false to
 * OnRewardVideoReward. The other listeners log or do nothing, except that a rendered express ad's
 * width goes into AdManager.x.
 */
using ByteDance.Union;
using System.Collections.Generic;
using UnityEngine;

public sealed class AppDownloadListener : IAppDownloadListener
{
	AdManager adManager;
	
	public AppDownloadListener(AdManager adManager)
	{
		this.adManager = adManager;
	}

	public void OnIdle()
	{
	}

	public void OnDownloadActive(long totalBytes, long currBytes, string fileName, string appName)
	{
	}

	public void OnDownloadPaused(long totalBytes, long currBytes, string fileName, string appName)
	{
	}

	public void OnDownloadFailed(long totalBytes, long currBytes, string fileName, string appName)
	{
	}

	public void OnDownloadFinished(long totalBytes, string fileName, string appName)
	{
	}

	public void OnInstalled(string fileName, string appName)
	{
	}
}

//激励视频加载监听器
public sealed class RewardVideoAdListener : IRewardVideoAdListener
{
	AdManager adManager;
	
	public RewardVideoAdListener(AdManager adManager)
	{
		this.adManager = adManager;
	}

	public void OnError(int code, string message)
	{
        // Every load error, whatever its code, ends the request with false through OnRewardError.
        adManager.OnRewardError();
        Debug.LogError("OnRewardError: " + message);
	}

	public void OnExpressRewardVideoAdLoad(ExpressRewardVideoAd ad)
	{
		Debug.Log("OnExpressRewardVideoAdLoad");
		
	}

	public void OnRewardVideoAdLoad(RewardVideoAd ad)
	{
		Debug.Log("OnRewardVideoAdLoad");
		// The ad is stored before OnRewardVideoLoad runs because that method shows
		// adManager.rewardAd.
		adManager.rewardAd = ad;
		ad.SetRewardAdInteractionListener(new RewardAdInteractionListener(adManager));

        adManager.OnRewardVideoLoad();
    }

    public void OnRewardVideoCached()
    {
        Debug.Log("OnRewardVideoCached");
	}
}

//激励视频交互监听器
public sealed class RewardAdInteractionListener : IRewardAdInteractionListener
{
	AdManager adManager;

	
	public RewardAdInteractionListener(AdManager adManager)
	{
		this.adManager = adManager;
	}

	public void OnAdShow()
	{
		Debug.Log("rewardVideoAd show");
	}

	public void OnAdVideoBarClick()
	{
		Debug.Log("rewardVideoAd bar click");
	}

	/// <summary>
	/// Close only logs; the result reaches AdManager from OnVideoComplete or OnVideoError.
	/// </summary>
	public void OnAdClose()
	{
        Debug.Log("rewardVideoAd close");
	}

	public void OnVideoComplete()
	{
		Debug.Log("rewardVideoAd complete");
        adManager.OnRewardVideoReward(true);
	}

	public void OnVideoError()
	{
		Debug.LogError("rewardVideoAd error");
        adManager.OnRewardVideoReward(false);
    }

	public void OnRewardVerify(bool rewardVerify, int rewardAmount, string rewardName)
	{
		// Only logs the verify result; AdManager reports the reward from OnVideoComplete.
		Debug.Log("verify:" + rewardVerify + " amount:" + rewardAmount + " name:" + rewardName);
	}
}


//横幅加载监听器
public sealed class BannerAdListener : IBannerAdListener
{
    AdManager adManager;
    public BannerAdListener(AdManager adManager)
    {
        this.adManager = adManager;
    }

    public void OnBannerAdLoad(BannerAd ad)
    {
        
    }

	public void OnError(int code, string message)
	{
		Debug.LogError(code + "_Splash_" + message);
	}
}



public sealed class BannerInteractionListener : IBannerAdInteractionListener
{
   
    public void OnAdClicked(int type)
    {
        

    }
    public void OnAdShow(int type)
    {
        

    }
}


//信息流监听器
public sealed class ExpressAdListener : IExpressAdListener
{

    AdManager adManager;
    private int type;
    public ExpressAdListener(AdManager adManager,int type)
    {
        Debug.LogError ("  加载新广告   绑定广告加载事件   type  is "+type);
		this.adManager = adManager;
        this.type = type;
    }

    public void OnError(int code, string message)
    {
        Debug.LogError("onExpressAdError: " + message);
    }

    public void OnExpressAdLoad(List<ExpressAd> ads)
    {
        Debug.LogError("OnExpressAdLoad unity type is  "+type+"  "+ads.Count);
        // The loop breaks after its first pass, so only the first ad is looked at, and every type
        // case is empty.
        foreach (ExpressAd ad in ads)
        {
            switch (type)
            {
                case 0:
                  
                    break;
                case 1:
                
                    break;
                case 2:
                 
                    break;
            }
            break;
        }
    }
}

public sealed class ExpressAdInteractionListener : IExpressAdInteractionListener
{
    AdManager adManager;
   
    private int type;
    public ExpressAdInteractionListener(AdManager adManager,int type)
    {
		this.adManager = adManager;
        this.type = type;
               
	}

    public void OnAdClicked(ExpressAd ad)
	{

        Debug.LogError("express C# OnAdClicked,type:"+type);
    }

	public void OnAdShow(ExpressAd ad)
	{
        Debug.LogError("express C# OnAdShow,type:"+type);
       
    }

	public void OnAdViewRenderError(ExpressAd ad, int code, string message)
	{
		Debug.LogError("express C# OnAdViewRenderError,type:" + type);
	}

	public void OnAdViewRenderSucc(ExpressAd ad, float width, float height)
	{
		// The rendered width goes into AdManager.x, and the height is not kept.
		adManager.x = width;
        Debug.LogError("express C# OnAdViewRenderSucc,type:" + type);
		
	}

    public void OnAdClose(ExpressAd ad)
    {

        Debug.LogError("express C# OnAdClose,type:" + type);
    }

}
