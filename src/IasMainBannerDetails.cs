/*
 * Holds an ad's link, texture and integer slot id; the empty constructor leaves them null and
 * zero.
 */
using UnityEngine;
public class IasMainBannerDetails
{
	public IasMainBannerDetails (string adUrl, Texture adTexture, int slotId)
	{
		AdUrl = adUrl;
		AdTexture = adTexture;
		SlotId = slotId;
	}

	public IasMainBannerDetails ()
	{
	}

	public string AdUrl { get; private set; }

	public Texture AdTexture { get; private set; }

	public int SlotId { get; private set; }
}
