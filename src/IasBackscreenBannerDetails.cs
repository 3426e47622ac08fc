/*
 * Holds an ad's link, texture and string slot id, set only by the full constructor; otherwise they
 * stay null.
 */
using UnityEngine;
public class IasBackscreenBannerDetails
{
	public IasBackscreenBannerDetails (string adUrl, Texture adTexture, string slotId)
	{
		AdUrl = adUrl;
		AdTexture = adTexture;
		SlotId = slotId;
	}

	public IasBackscreenBannerDetails ()
	{
	}


	public string AdUrl { get; private set; }

	public Texture AdTexture { get; private set; }

	public string SlotId { get; private set; }
}
