using UnityEngine;

namespace Tether
{
	/// <summary>
	/// Extends the plain ad callbacks with banner events; banners report separately from
	/// full-screen ads.
	/// </summary>
	public interface IAdDisplayDelegate
	{
		// our ad is shown
		void adShown();

		// our add is hidden
		void adHidden();

		// our ad failed
		void adFailed();

		// banner has been shown
		void bannerShown();

		// banner has failed
		void bannerFailed();
	}
}
