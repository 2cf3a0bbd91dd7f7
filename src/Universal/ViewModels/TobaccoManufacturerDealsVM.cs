/*
 * Loads the promotion brand lists for several tobacco manufacturers from pipe-separated strings
 * held in LoadedData, and builds links to each manufacturer's deals pages. _LoadData clears
 * AllBrands, runs the three loaders, then joins the Talrizo, Cyrotor and other lists in that
 * order. Each loader splits its string and keeps only the tokens that are keys in the matching
 * brand map, so unknown names are dropped. Talrizo links need a key and token fetched by rdc id
 * and cached here, while Cyrotor links read account fields that UpdateCyrotorAccountId fills in
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Plugin.Maui.ScreenBrightness;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

using static Universal.ViewModels.BaseVM;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace Universal.ViewModels;

public partial class TobaccoManufacturerDealsVM : BaseVM {
	/// <summary>
	/// Cached key and token record, reused across GetTalrizoBrandUrl calls and fetched again when
	/// it is null or within a minute of expiry.
	/// </summary>
	private TalrizoOdaRdc TalrizoOdaRdc { get; set; }
	[ObservableProperty]
	private string _favoriteStore;
	[ObservableProperty]
	private string _cyrotorFavoriteStore;
	public ObservableCollection<string> AllBrands { get; set; } = [];
	public ObservableCollection<string> TalrizoBrands { get; set; } = [];
	public ObservableCollection<string> CyrotorBrands { get; set; } = [];
	public ObservableCollection<string> ItgBrands { get; set; } = [];
	public ObservableCollection<string> ZynBrands { get; set; } = [];
	public ObservableCollection<string> JuulBrands { get; set; } = [];
	public ObservableCollection<string> JtiBrands { get; set; } = [];
	public ObservableCollection<string> OtherBrands { get; set; } = [];

	public TobaccoManufacturerDealsVM() { }

	/// <summary>
	/// The loaders contain no await, so each one finishes synchronously before WhenAll sees it, and
	/// the collections are never filled at the same time.
	/// </summary>
	protected override async Task<bool> _LoadData() {
		AllBrands.Clear();
		await Task.WhenAll(LoadTalrizoBrands(), LoadCYROTORBrands(), LoadAllOtherBrands());
		AllBrands.AddRange(TalrizoBrands);
		AllBrands.AddRange(CyrotorBrands);
		AllBrands.AddRange(OtherBrands);
		IsWorking = false;
		return false;
	}

	/// <summary>
	/// Each block runs only when its EaivSettings flag is set. A manufacturer whose flag is off
	/// keeps its previous list untouched but is left out of OtherBrands.
	/// </summary>
	protected async Task<bool> LoadAllOtherBrands() {
		OtherBrands.Clear();
		if (LoadedData.EaivSettings.HasITG) {
			ItgBrands.Clear();
			var brandsString = LoadedData.TobaccoPromotionBrandsITG;
			// Tokens are lowercased because the map keys are lowercase, and a null or empty string
			// yields no brands. For example, "Winston|KOOL|foo" keeps winston and kool and drops
			// foo.
			var unformattedBrands = string.IsNullOrEmpty(brandsString) ? [] : brandsString.ToLower().Split('|');
			foreach (var brand in unformattedBrands) {
				if (ItgBrandMap.TryGetValue(brand, out var _))
					ItgBrands.Add(brand);
			}
			OtherBrands.AddRange(ItgBrands);
		}
		if (LoadedData.EaivSettings.HasZyn) {
			ZynBrands.Clear();
			var brandsString = LoadedData.TobaccoPromotionBrandsZyn;
			var unformattedBrands = string.IsNullOrEmpty(brandsString) ? [] : brandsString.ToLower().Split('|');
			foreach (var brand in unformattedBrands) {
				if (ZynBrandMap.TryGetValue(brand, out var _))
					ZynBrands.Add(brand);
			}
			OtherBrands.AddRange(ZynBrands);
		}
		if (LoadedData.EaivSettings.HasJuul) {
			JuulBrands.Clear();
			var brandsString = LoadedData.TobaccoPromotionBrandsJuul;
			var unformattedBrands = string.IsNullOrEmpty(brandsString) ? [] : brandsString.ToLower().Split('|');
			foreach (var brand in unformattedBrands) {
				if (JuulBrandMap.TryGetValue(brand, out var _))
					JuulBrands.Add(brand);
			}
			OtherBrands.AddRange(JuulBrands);
		}
		if (LoadedData.EaivSettings.HasJTI) {
			JtiBrands.Clear();
			var brandsString = LoadedData.TobaccoPromotionBrandsJTI;
			var unformattedBrands = string.IsNullOrEmpty(brandsString) ? [] : brandsString.ToLower().Split('|');
			foreach (var brand in unformattedBrands) {
				if (JtiBrandMap.TryGetValue(brand, out var _))
					JtiBrands.Add(brand);
			}
			OtherBrands.AddRange(JtiBrands);
		}
		return false;
	}

	protected async Task<bool> LoadTalrizoBrands() {
		TalrizoBrands.Clear();
		FavoriteStore = string.Empty;
		// Unlike the other loaders, this one does not lowercase the tokens. The default dictionary
		// comparer is case-sensitive, so "Marlboro" would not match the key marlboro.
		var unformattedBrands = LoadedData.TobaccoPromotionBrands.Split('|');
		foreach (var brand in unformattedBrands) {
			if (TalrizoBrandMap.TryGetValue(brand, out var _))
				TalrizoBrands.Add(brand);
		}
		return false;
	}
	/// <summary>
	/// Returns null, with IsWorking cleared, when the cached record lacks either the key or the
	/// token.
	/// </summary>
	public async Task<string> GetTalrizoBrandUrl(string brandName) {
		IsWorking = true;
		App.DeviceSpecRepo.TryGetDeviceSpecValue("TalrizoSelectedRDC", out string selectedRdcId);
		// Falls back to rdc id "1" when no id is stored on the device or the stored id is empty.
		if (string.IsNullOrEmpty(selectedRdcId)) selectedRdcId = "1";
		if (TalrizoOdaRdc == null)
			TalrizoOdaRdc = await GetTalrizoOdaRdc(selectedRdcId);
		else {
			var exp = TalrizoOdaRdc.oauth_token_prod_expiration;
			var now = DateTime.UtcNow;
			// A token that has already expired gives a negative difference and is also refreshed.
			// For example, 30 seconds left is 0.5 minutes, which is below 1, so a new record is
			// fetched.
			if ((exp - now).TotalMinutes < 1)
				TalrizoOdaRdc = await GetTalrizoOdaRdc(selectedRdcId);
		}

		if (string.IsNullOrEmpty(TalrizoOdaRdc.oda_key) || string.IsNullOrEmpty(TalrizoOdaRdc.oauth_token_prod)) {
			IsWorking = false;
			return null;
		}
		var loyaltyId = _currentShell.CardMemberUser.CardNumber;
		var url = new System.Text.StringBuilder(LoadedData.TalrizoOdaBaseUrl);
		// The '?' is added only if the base URL lacks it, so every query starts with
		// "?&brand=...".
		if (!url.ToString().EndsWith('?')) url.Append('?');
		url.Append("&brand=").Append(brandName);
		// Latitude, longitude and color are always sent empty.
		url.Append("&lat=&lon=&color=&loyalty_id=").Append(loyaltyId);
		url.Append("&subscription-key=").Append(TalrizoOdaRdc.oda_key);
		url.Append("&access-token=").Append(TalrizoOdaRdc.oauth_token_prod);
		var result = url.ToString();
		IsWorking = false;
		return result;
	}
	private static async Task<TalrizoOdaRdc> GetTalrizoOdaRdc(string rdcId) 
		=> await SharedClient.SelectTalrizoRdcById(rdcId);

	#region CYROTOR_Members
	protected async Task<bool> LoadCYROTORBrands() {
		CyrotorBrands.Clear();
		CyrotorFavoriteStore = string.Empty;
		var unformattedBrands = LoadedData.TobaccoPromotionBrandsCYROTOR.Split('|');
		foreach (var brand in unformattedBrands) {
			if (CyrotorBrandMap.TryGetValue(brand, out var _))
				CyrotorBrands.Add(brand);
		}
		return false;
	}
	/// <summary>
	/// Short-circuits to false without any lookup when no account id is stored or the stored id is
	/// empty. Otherwise it returns the result of the field update.
	/// </summary>
	public async Task<bool> UpdateCyrotorAccountId() {
		var AccountIDfound = App.DeviceSpecRepo.TryGetDeviceSpecValue("CYROTORSelectedAccountID", out string AccountID);
		return AccountIDfound && !string.IsNullOrEmpty(AccountID) && await UpdateCyrotorAccountFields(AccountID);
	}
	private async Task<bool> UpdateCyrotorAccountFields(string cyrotorAccountId) {
		IsWorking = true;
		DataTable tbl = await SharedClient.SelectAccountIDByAccountID(cyrotorAccountId);
		// IsWorking is cleared as soon as the query returns, before the table is read.
		IsWorking = false;
		try {
			// A null or empty table returns false, and an exception while reading the columns is
			// logged and also returns false.
			if (tbl != null && tbl.Rows.Count > 0) {
                LoadedData.CyrotorDppLevel = tbl.GetString("cyrotor_dpp_level");
                LoadedData.CyrotorRbdsCode = tbl.GetString("cyrotor_rbds_code");
                LoadedData.CyrotorSingleSignOn = tbl.GetString("cyrotor_sso_flag");
                return true;
			} else {
				return false;
			}
		} catch (Exception ex) {
			StaticUtilities.DebugMessage(ex);
			return false;
		}
	}
	public string GetCyrotorBrandUrl(string brandName) {
		var rbdsCode = LoadedData.CyrotorRbdsCode;
		var ssoFlag = LoadedData.CyrotorSingleSignOn;
		var url = StaticUtilities.GetPropValue<string>(typeof(LoadedData), brandName + "WebsitePrefix");
		var result = "https://" + url + "/?RBDSCode=" + rbdsCode;
		var loyaltyId = _currentShell?.CardMemberUser?.CardNumber;
		// The loyalty id and opt-in are appended only when the flag is exactly "Y" and a card
		// number is present.
		if (ssoFlag == "Y" && loyaltyId != null) {
			return result + "&lid=" + loyaltyId + "&optIn=Y";
		}
        return result;
    }
	#endregion CYROTOR_Members

	/// <summary>
	/// Every brand map is an expression-bodied property, so each access builds a new dictionary.
	/// The loaders here only test its keys.
	/// </summary>
	private static Dictionary<string, string> TalrizoBrandMap => new()
	{
		{ "marlboro", "Marlboro" },
		{ "lm", "L&M" },
		{ "copenhagen", "Copenhagen" },
		{ "blackandmild", "Black & Mild" },
		{ "skoal", "Skoal" },
	};
	private static Dictionary<string, string> CyrotorBrandMap => new()
	{
		{ "camel", "Camel" },
		{ "newport", "Newport" },
		{ "pallmall", "Pall Mall" },
		{ "luckystrike", "Lucky Strike" },
		{ "americanspirit", "American Spirit" },
		{ "grizzly", "Grizzly" },
		{ "velo", "Velo" },
		{ "vuse", "Vuse" },
	};
	private static Dictionary<string, string> ItgBrandMap => new()
	{
		{ "winston", "Winston" },
		{ "kool", "Kool" },
		{ "maverick", "Maverick" },
	};
	private static Dictionary<string, string> ZynBrandMap => new()
	{
		{ "zyn", "Zyn" },
	};
	private static Dictionary<string, string> JtiBrandMap => new()
	{
		{ "ldcigarettes", "LDCigarettes"},
	};
	private static Dictionary<string, string> JuulBrandMap => new()
	{
		{ "juul", "Juul" },
	};
}
