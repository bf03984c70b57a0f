/*
 * Holds one player's account data and per-side play and win counters as a Unity component, and
 * moves them to and from XML. loadFromWebAppXML fills the profile from an account document that
 * also carries the private session token. serializePublicXML writes a shareable subset that
 * deserializePublicXML reads back into another instance. Counters are kept in SafeInt fields
 * behind int properties, and nWins and nPlays sum them on every read. The country setter keeps
 * countryFull in step with the two-letter code, and each loader assigns fields one by one, so a
 * failure partway leaves the profile partly updated.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

/*
 * Serialization only takes care of some items.
 * when we save we save the whole stuff.
 * Then we can load the latter player.
 */

namespace RENNOTIA.OGAT {
/// <summary>
/// A MonoBehaviour, so instances live on GameObjects and the SerializeField and public fields below
/// are what Unity stores with the component. Every member is an instance member, so each profile
/// object keeps its own counters and tokens.
/// </summary>
public class UserProfile : MonoBehaviour {
	/// <summary>
	/// Avatar choice, read from "ai" by loadFromWebAppXML and from "avt" by deserializePublicXML.
	/// "avt" is also the tag serializePublicXML writes.
	/// </summary>
	public int avatarIndex;

	//not serializable
	[System.NonSerialized]
	public float xpGain = 0f;
	/// <summary>
	/// This field and xpGain above are excluded from Unity serialization, and no method in this
	/// class reads or writes them.
	/// </summary>
	[System.NonSerialized]
	public float lvlGain = 0f;

#region Basic

	/// <summary>
	/// username, uid, clan and the tokens start as string.Empty rather than null, so the XML
	/// writers can pass them to CreateTextNode before any load has run.
	/// </summary>
	public string username = string.Empty;
	public string uid = string.Empty;

	/// <summary>
	/// Set only when the account XML has a /p/t node and never written by serializePublicXML, so it
	/// stays out of the public document.
	/// </summary>
	public string session_token = string.Empty;
	/// <summary>
	/// Derived from session_token by Utils.CreateSha1Hash in loadFromWebAppXML. It is the token
	/// value sent in the public XML and in verify's form.
	/// </summary>
	public string public_session_token = string.Empty;
	
	//in game stats
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_guard = new RENNOTIA.Util.SafeInt( -1 );
	/// <summary>
	/// Like the guard counter above, every play and win counter is constructed with -1, before any
	/// XML has set it. If all 24 summed counters held -1, nPlays and nWins would each return -24.
	/// </summary>
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_thief = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_guard = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_thief = new RENNOTIA.Util.SafeInt( -1 );

	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_survivor = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_zombie = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_survivor = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_zombie = new RENNOTIA.Util.SafeInt( -1 );

	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_counterTerr = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_terrorist = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_counterTerr = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_terrorist = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_tdm_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_tdm_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_tdm_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_tdm_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_mb_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_mb_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_mb_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_mb_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_soc_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_soc_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_soc_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_soc_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_ig_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_ig_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_ig_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_ig_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_vip_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_vip_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_vip_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_vip_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_ctf_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_ctf_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_ctf_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_ctf_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_igctf_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_igctf_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_igctf_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_igctf_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_gctf_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_gctf_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_gctf_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_gctf_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_sl_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_sl_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_sl_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_sl_red = new RENNOTIA.Util.SafeInt( -1 );
	
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_gtdm_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nPlays_gtdm_red = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_gtdm_blue = new RENNOTIA.Util.SafeInt( -1 );
	[SerializeField]
	private RENNOTIA.Util.SafeInt _nWins_gtdm_red = new RENNOTIA.Util.SafeInt( -1 );

	/// <summary>
	/// Experience starts at 0. level starts at 1 and is recomputed from xp whenever
	/// loadFromWebAppXML runs.
	/// </summary>
	[SerializeField]
	private RENNOTIA.Util.SafeInt _xp = new RENNOTIA.Util.SafeInt(0);
	[SerializeField]
	private RENNOTIA.Util.SafeInt _level = new RENNOTIA.Util.SafeInt(1);

	/// <summary>
	/// Taken from "rt" in both loaders and written back under the same tag.
	/// </summary>
	[SerializeField]
	private RENNOTIA.Util.SafeInt _rating = new RENNOTIA.Util.SafeInt(0);	//starts at 0
	/// <summary>
	/// Read from a required "clan" node by both loaders. An empty element gives an empty string,
	/// but a missing one throws.
	/// </summary>
	public string clan = string.Empty;

	/// <summary>
	/// creationDate, serialKey and activationKey keep their empty default unless loadFromWebAppXML
	/// finds the matching optional node. activationKey is not set anywhere in this class.
	/// </summary>
	public string creationDate = string.Empty;
	public string serialKey = string.Empty;
	public string activationKey = string.Empty;

	//Country of origin
	[SerializeField]
	string _country = string.Empty;		// 2 letters code (us, pt, br...)
	/// <summary>
	/// Filled only by the country setter, so assigning _country directly would leave it stale.
	/// </summary>
	public string countryFull = string.Empty;
	public string email = string.Empty;
	/// <summary>
	/// Read from the optional "ap" node in the account XML and not part of the public XML.
	/// </summary>
	public string accountPlatform = string.Empty;

	/// <summary>
	/// Compared with exact, case-sensitive strings by accountTypePretty, so "ogat_vip" is not
	/// treated like "OGAT_vip".
	/// </summary>
	public string accountType = string.Empty;

	
	/// <summary>
	/// Maps known account type codes to display names, for example "OGAT_mrbacker" gives "Mr
	/// Backer" and empty gives "Free". Any other value is returned unchanged, so "beta" gives
	/// "beta". A null accountType matches no branch and comes back as null.
	/// </summary>
	public string accountTypePretty {
		get {
			if( accountType == string.Empty )
				return "Free";
			else if( accountType == "dev" )
				return "Developer";
			else if( accountType == "OGAT_civilian" )
				return "Civilian";
			else if( accountType == "OGAT_funders_army" )
				return "Funders Army";
			else if( accountType == "OGAT_mrbacker" )
				return "Mr Backer";
			else if( accountType == "OGAT_patronsaint" )
				return "Patron Saint";
			else if( accountType == "OGAT_supporter" )
				return "Supporter";
			else if( accountType == "OGAT_collector" )
				return "Collector";
			else if( accountType == "OGAT_vip" )
				return "V.I.P.";
			else if( accountType == "OGAT_zombielover" )
				return "Zombie Lover";

			return accountType;
		}
	}

	/// <summary>
	/// Two-letter code. Both loaders assign through this property rather than the field, so
	/// countryFull is refreshed as a side effect.
	/// </summary>
	public string country {
		get {
			return _country;
		}
		// Stores the code first, then looks up the full name with CountryCodes.getFullCountryName.
		// Any code the loaders read is passed straight to that lookup.
		set {
			//save code
			_country = value;

			//get full name
			countryFull = CountryCodes.getFullCountryName( _country );
		}
	}
	
	/// <summary>
	/// The int counter properties below each read and write the .val of one SafeInt field. Code
	/// outside this class should use them and not the backing fields.
	/// </summary>
	public int nPlays_survivor {
		get { return _nPlays_survivor.val; }
		set { _nPlays_survivor.val = value; }
	}
	public int nPlays_zombie {
		get {	return _nPlays_zombie.val; }
		set { _nPlays_zombie.val = value; }
	}
	public int nWins_survivor {
		get {	return _nWins_survivor.val; }
		set { _nWins_survivor.val = value; }
	}
	public int nWins_zombie {
		get {	return _nWins_zombie.val; }
		set { _nWins_zombie.val = value; }
	}
	
	public int nPlays_counterTerr {
		get {	return _nPlays_counterTerr.val; }
		set { _nPlays_counterTerr.val = value; }
	}
	public int nWins_counterTerr {
		get {	return _nWins_counterTerr.val; }
		set { _nWins_counterTerr.val = value; }
	}
	public int nPlays_terrorist {
		get {	return _nPlays_terrorist.val; }
		set { _nPlays_terrorist.val = value; }
	}
	public int nWins_terrorist {
		get {	return _nWins_terrorist.val; }
		set { _nWins_terrorist.val = value; }
	}
	
	
	public int nPlays_tdm_blue {
		get {	return _nPlays_tdm_blue.val; }
		set { _nPlays_tdm_blue.val = value; }
	}
	public int nWins_tdm_blue {
		get {	return _nWins_tdm_blue.val; }
		set { _nWins_tdm_blue.val = value; }
	}
	
	public int nPlays_tdm_red {
		get {	return _nPlays_tdm_red.val; }
		set { _nPlays_tdm_red.val = value; }
	}
	public int nWins_tdm_red {
		get {	return _nWins_tdm_red.val; }
		set { _nWins_tdm_red.val = value; }
	}

	public int nPlays_gtdm_blue {
		get {	return _nPlays_gtdm_blue.val; }
		set { _nPlays_gtdm_blue.val = value; }
	}
	public int nWins_gtdm_blue {
		get {	return _nWins_gtdm_blue.val; }
		set { _nWins_gtdm_blue.val = value; }
	}
	
	public int nPlays_gtdm_red {
		get {	return _nPlays_gtdm_red.val; }
		set { _nPlays_gtdm_red.val = value; }
	}
	public int nWins_gtdm_red {
		get {	return _nWins_gtdm_red.val; }
		set { _nWins_gtdm_red.val = value; }
	}
	
	public int nPlays_mb_blue {
		get {	return _nPlays_mb_blue.val; }
		set { _nPlays_mb_blue.val = value; }
	}
	public int nWins_mb_blue {
		get {	return _nWins_mb_blue.val; }
		set { _nWins_mb_blue.val = value; }
	}
	
	public int nPlays_mb_red {
		get {	return _nPlays_mb_red.val; }
		set { _nPlays_mb_red.val = value; }
	}
	public int nWins_mb_red {
		get {	return _nWins_mb_red.val; }
		set { _nWins_mb_red.val = value; }
	}
	
	public int nPlays_soc_blue {
		get {	return _nPlays_soc_blue.val; }
		set { _nPlays_soc_blue.val = value; }
	}
	public int nWins_soc_blue {
		get {	return _nWins_soc_blue.val; }
		set { _nWins_soc_blue.val = value; }
	}
	
	public int nPlays_soc_red {
		get {	return _nPlays_soc_red.val; }
		set { _nPlays_soc_red.val = value; }
	}
	public int nWins_soc_red {
		get {	return _nWins_soc_red.val; }
		set { _nWins_soc_red.val = value; }
	}

	public int nPlays_ig_blue {
		get {	return _nPlays_ig_blue.val; }
		set { _nPlays_ig_blue.val = value; }
	}
	public int nWins_ig_blue {
		get {	return _nWins_ig_blue.val; }
		set { _nWins_ig_blue.val = value; }
	}
	
	public int nPlays_ig_red {
		get {	return _nPlays_ig_red.val; }
		set { _nPlays_ig_red.val = value; }
	}
	public int nWins_ig_red {
		get {	return _nWins_ig_red.val; }
		set { _nWins_ig_red.val = value; }
	}
	
	public int nPlays_vip_blue {
		get {	return _nPlays_vip_blue.val; }
		set { _nPlays_vip_blue.val = value; }
	}
	public int nWins_vip_blue {
		get {	return _nWins_vip_blue.val; }
		set { _nWins_vip_blue.val = value; }
	}
	
	public int nPlays_vip_red {
		get {	return _nPlays_vip_red.val; }
		set { _nPlays_vip_red.val = value; }
	}
	public int nWins_vip_red {
		get {	return _nWins_vip_red.val; }
		set { _nWins_vip_red.val = value; }
	}
	
	public int nPlays_ctf_blue {
		get {	return _nPlays_ctf_blue.val; }
		set { _nPlays_ctf_blue.val = value; }
	}
	public int nWins_ctf_blue {
		get {	return _nWins_ctf_blue.val; }
		set { _nWins_ctf_blue.val = value; }
	}
	
	public int nPlays_ctf_red {
		get {	return _nPlays_ctf_red.val; }
		set { _nPlays_ctf_red.val = value; }
	}
	public int nWins_ctf_red {
		get {	return _nWins_ctf_red.val; }
		set { _nWins_ctf_red.val = value; }
	}
	
	public int nPlays_igctf_blue {
		get {	return _nPlays_igctf_blue.val; }
		set { _nPlays_igctf_blue.val = value; }
	}
	public int nWins_igctf_blue {
		get {	return _nWins_igctf_blue.val; }
		set { _nWins_igctf_blue.val = value; }
	}

	public int nPlays_igctf_red {
		get {	return _nPlays_igctf_red.val; }
		set { _nPlays_igctf_red.val = value; }
	}
	public int nWins_igctf_red {
		get {	return _nWins_igctf_red.val; }
		set { _nWins_igctf_red.val = value; }
	}
	
	public int nPlays_gctf_blue {
		get {	return _nPlays_gctf_blue.val; }
		set { _nPlays_gctf_blue.val = value; }
	}
	public int nWins_gctf_blue {
		get {	return _nWins_gctf_blue.val; }
		set { _nWins_gctf_blue.val = value; }
	}
	
	public int nPlays_gctf_red {
		get {	return _nPlays_gctf_red.val; }
		set { _nPlays_gctf_red.val = value; }
	}
	public int nWins_gctf_red {
		get {	return _nWins_gctf_red.val; }
		set { _nWins_gctf_red.val = value; }
	}
	
	public int nPlays_sl_blue {
		get {	return _nPlays_sl_blue.val; }
		set { _nPlays_sl_blue.val = value; }
	}
	public int nWins_sl_blue {
		get {	return _nWins_sl_blue.val; }
		set { _nWins_sl_blue.val = value; }
	}
	
	public int nPlays_sl_red {
		get {	return _nPlays_sl_red.val; }
		set { _nPlays_sl_red.val = value; }
	}
	public int nWins_sl_red {
		get {	return _nWins_sl_red.val; }
		set { _nWins_sl_red.val = value; }
	}
	

	/// <summary>
	/// The guard and thief pair are the first counters read from the XML, as npg, npt, nwg and nwt.
	/// </summary>
	public int nPlays_guard {
		get {	return _nPlays_guard.val; }
		set { _nPlays_guard.val = value; }
	}
	public int nPlays_thief {
		get {	return _nPlays_thief.val; }
		set { _nPlays_thief.val = value; }
	}
	public int nWins_guard {
		get {
			return _nWins_guard.val;
		}
		set {
			_nWins_guard.val = value;
		}
	}
	public int nWins_thief {
		get {
			return _nWins_thief.val;
		}
		set {
			_nWins_thief.val = value;
		}
	}

	/// <summary>
	/// Assigning xp does not change level. Only loadFromWebAppXML recomputes level, right after xp
	/// is set.
	/// </summary>
	public int xp {
		get {
			return _xp.val;
		}
		set {
			_xp.val = value;
		}
	}
	
	/// <summary>
	/// Written to the public XML as "lv" and read back directly there, with no XP lookup, since xp
	/// is not in that document.
	/// </summary>
	public int level {
		get {
			return _level.val;
		}
		set {
			_level.val = value;
		}
	}
	
	public int rating {
		get {
			return _rating.val;
		}
		set {
			_rating.val = value;
		}
	}

	/// <summary>
	/// Sums 24 win counters on every read: guard, thief, survivor, zombie, counterTerr, terrorist,
	/// and blue and red of tdm, mb, soc, ig, vip, ctf, igctf, sl and gtdm. The gctf pair is not
	/// among the terms. For example, with 3 guard wins and 2 tdm_red wins and every other counter
	/// at 0, it returns 5.
	/// </summary>
	public int nWins {
		get {
			return ( nWins_guard + nWins_thief +
			nWins_survivor + nWins_zombie +
			nWins_counterTerr + nWins_terrorist +
			nWins_tdm_blue + nWins_tdm_red +
			nWins_mb_blue + nWins_mb_red +
			nWins_soc_blue + nWins_soc_red +
			nWins_ig_blue + nWins_ig_red +
			nWins_vip_blue + nWins_vip_red +
			nWins_ctf_blue + nWins_ctf_red +
			nWins_igctf_blue + nWins_igctf_red +
			nWins_sl_blue + nWins_sl_red +
			nWins_gtdm_blue + nWins_gtdm_red
			);
		}
	}

	/// <summary>
	/// Uses the same 24 fields as nWins but for plays, again leaving out the gctf pair. Each read
	/// adds all the terms afresh, so there is no cached total to keep in sync.
	/// </summary>
	public int nPlays {
		get {
			return ( nPlays_guard + nPlays_thief
			         +nPlays_survivor + nPlays_zombie
			         +nPlays_counterTerr + nPlays_terrorist
			         +nPlays_tdm_blue + nPlays_tdm_red
			         +nPlays_mb_blue + nPlays_mb_red
			         +nPlays_soc_blue + nPlays_soc_red
			         +nPlays_ig_blue + nPlays_ig_red
			         +nPlays_vip_blue + nPlays_vip_red
			         +nPlays_ctf_blue + nPlays_ctf_red
			         +nPlays_igctf_blue + nPlays_igctf_red
			         +nPlays_sl_blue + nPlays_sl_red
			         +nPlays_gtdm_blue + nPlays_gtdm_red
			         );
		}
	}

#endregion
#region XML

	/// <summary>
	/// Fills the profile from the account XML, whose root element is &lt;p&gt;. Every node read
	/// without a null check is required: a missing one makes InnerText throw a
	/// NullReferenceException, and non-numeric counter text makes int.Parse throw. Fields already
	/// assigned before the throw keep their new values. The gctf counters are not read here.
	/// </summary>
	public void loadFromWebAppXML( string xmlData ) {
		XmlDocument doc = new XmlDocument();
		// With no resolver, LoadXml does not fetch external DTDs or entities named in the input.
		doc.XmlResolver = null;
		doc.LoadXml( xmlData );
		
		//special case, token can be null, but be aware!
		if( doc.SelectSingleNode("/p/t") != null ) {
			// Only reached when /p/t exists. Without it, both token fields keep whatever they held
			// before this call.
			session_token = doc.SelectSingleNode("/p/t").InnerText;
			public_session_token = RENNOTIA.Util.Utils.CreateSha1Hash( session_token );
		}

		// Required from here on: u, uid, xp, every counter tag down to nw_gtdm_r, clan, rt and cc.
		username = doc.SelectSingleNode("/p/u").InnerText;	
		uid = doc.SelectSingleNode("/p/uid").InnerText;
		
		// xp must be set before the next step, because the level lookup is given the freshly
		// parsed value.
		xp = int.Parse( doc.SelectSingleNode("/p/xp").InnerText );
		
		//update level given the XP information
		level = LevelsProgression.getLevelByXP( xp );
		
		// Tags follow np/nw plus a short side code. The guard, thief, survivor and zombie tags use
		// the shorter npg/nwg style with no underscore.
		nPlays_guard = int.Parse( doc.SelectSingleNode("/p/npg").InnerText );
		nPlays_thief = int.Parse( doc.SelectSingleNode("/p/npt").InnerText );
		nWins_guard = int.Parse( doc.SelectSingleNode("/p/nwg").InnerText );
		nWins_thief = int.Parse( doc.SelectSingleNode("/p/nwt").InnerText );

		nPlays_survivor = int.Parse( doc.SelectSingleNode("/p/nps").InnerText );
		nPlays_zombie = int.Parse( doc.SelectSingleNode("/p/npz").InnerText );
		nWins_survivor = int.Parse( doc.SelectSingleNode("/p/nws").InnerText );
		nWins_zombie = int.Parse( doc.SelectSingleNode("/p/nwz").InnerText );

		nPlays_counterTerr = int.Parse( doc.SelectSingleNode("/p/np_ct").InnerText );
		nPlays_terrorist = int.Parse( doc.SelectSingleNode("/p/np_tr").InnerText );
		nWins_counterTerr = int.Parse( doc.SelectSingleNode("/p/nw_ct").InnerText );
		nWins_terrorist = int.Parse( doc.SelectSingleNode("/p/nw_tr").InnerText );

		nPlays_tdm_blue = int.Parse( doc.SelectSingleNode("/p/np_tdm_b").InnerText );
		nPlays_tdm_red = int.Parse( doc.SelectSingleNode("/p/np_tdm_r").InnerText );
		nWins_tdm_blue = int.Parse( doc.SelectSingleNode("/p/nw_tdm_b").InnerText );
		nWins_tdm_red = int.Parse( doc.SelectSingleNode("/p/nw_tdm_r").InnerText );

		nPlays_mb_blue = int.Parse( doc.SelectSingleNode("/p/np_mb_b").InnerText );
		nPlays_mb_red = int.Parse( doc.SelectSingleNode("/p/np_mb_r").InnerText );
		nWins_mb_blue = int.Parse( doc.SelectSingleNode("/p/nw_mb_b").InnerText );
		nWins_mb_red = int.Parse( doc.SelectSingleNode("/p/nw_mb_r").InnerText );

		nPlays_soc_blue = int.Parse( doc.SelectSingleNode("/p/np_soc_b").InnerText );
		nPlays_soc_red = int.Parse( doc.SelectSingleNode("/p/np_soc_r").InnerText );
		nWins_soc_blue = int.Parse( doc.SelectSingleNode("/p/nw_soc_b").InnerText );
		nWins_soc_red = int.Parse( doc.SelectSingleNode("/p/nw_soc_r").InnerText );

		nPlays_ig_blue = int.Parse( doc.SelectSingleNode("/p/np_ig_b").InnerText );
		nPlays_ig_red = int.Parse( doc.SelectSingleNode("/p/np_ig_r").InnerText );
		nWins_ig_blue = int.Parse( doc.SelectSingleNode("/p/nw_ig_b").InnerText );
		nWins_ig_red = int.Parse( doc.SelectSingleNode("/p/nw_ig_r").InnerText );

		nPlays_vip_blue = int.Parse( doc.SelectSingleNode("/p/np_vip_b").InnerText );
		nPlays_vip_red = int.Parse( doc.SelectSingleNode("/p/np_vip_r").InnerText );
		nWins_vip_blue = int.Parse( doc.SelectSingleNode("/p/nw_vip_b").InnerText );
		nWins_vip_red = int.Parse( doc.SelectSingleNode("/p/nw_vip_r").InnerText );

		nPlays_ctf_blue = int.Parse( doc.SelectSingleNode("/p/np_ctf_b").InnerText );
		nPlays_ctf_red = int.Parse( doc.SelectSingleNode("/p/np_ctf_r").InnerText );
		nWins_ctf_blue = int.Parse( doc.SelectSingleNode("/p/nw_ctf_b").InnerText );
		nWins_ctf_red = int.Parse( doc.SelectSingleNode("/p/nw_ctf_r").InnerText );

		nPlays_igctf_blue = int.Parse( doc.SelectSingleNode("/p/np_igctf_b").InnerText );
		nPlays_igctf_red = int.Parse( doc.SelectSingleNode("/p/np_igctf_r").InnerText );
		nWins_igctf_blue = int.Parse( doc.SelectSingleNode("/p/nw_igctf_b").InnerText );
		nWins_igctf_red = int.Parse( doc.SelectSingleNode("/p/nw_igctf_r").InnerText );

		nPlays_sl_blue = int.Parse( doc.SelectSingleNode("/p/np_sl_b").InnerText );
		nPlays_sl_red = int.Parse( doc.SelectSingleNode("/p/np_sl_r").InnerText );
		nWins_sl_blue = int.Parse( doc.SelectSingleNode("/p/nw_sl_b").InnerText );
		nWins_sl_red = int.Parse( doc.SelectSingleNode("/p/nw_sl_r").InnerText );

		nPlays_gtdm_blue = int.Parse( doc.SelectSingleNode("/p/np_gtdm_b").InnerText );
		nPlays_gtdm_red = int.Parse( doc.SelectSingleNode("/p/np_gtdm_r").InnerText );
		nWins_gtdm_blue = int.Parse( doc.SelectSingleNode("/p/nw_gtdm_b").InnerText );
		nWins_gtdm_red = int.Parse( doc.SelectSingleNode("/p/nw_gtdm_r").InnerText );
		
		// Element order in the input does not matter, since each value is found by its absolute
		// path under /p.
		clan = doc.SelectSingleNode("/p/clan").InnerText;	
		rating = int.Parse( doc.SelectSingleNode("/p/rt").InnerText );

		// Goes through the country setter, so countryFull is updated from the same code.
		country = doc.SelectSingleNode("/p/cc").InnerText;
		
		
		//COMPATIBILITY
		//optional fields, not always present in the account data
		if( doc.SelectSingleNode("/p/serial") != null ) {
			// The optional nodes below are only applied when present. If absent, each field keeps
			// its earlier value rather than being cleared.
			serialKey = doc.SelectSingleNode("/p/serial").InnerText;
		}
		if( doc.SelectSingleNode("/p/ap") != null ) {
			accountPlatform = doc.SelectSingleNode("/p/ap").InnerText;
		}
		if( doc.SelectSingleNode("/p/email") != null ) {
			email = doc.SelectSingleNode("/p/email").InnerText;
		}
		if( doc.SelectSingleNode("/p/cd") != null ) {
			creationDate = doc.SelectSingleNode("/p/cd").InnerText;
		}
		//account type is case sensitive
		if( doc.SelectSingleNode("/p/at") != null ) {
		   // Stored verbatim, so the case-sensitive comparisons in accountTypePretty see exactly
		   // what the server sent.
		   accountType = doc.SelectSingleNode("/p/at").InnerText;
		}
		
		//activate account if needed
		if( doc.SelectSingleNode("/p/notActive") != null ) {
			//activation is needed
			Game.instance.needActivation = true;
		}
		
		// Optional here under the tag "ai". The public XML uses "avt" for the same field.
		if( doc.SelectSingleNode("/p/ai") != null ) {
			avatarIndex = int.Parse( doc.SelectSingleNode("/p/ai").InnerText );
		}

	}
	
	/// <summary>
	/// Creates &lt;name&gt; holding val as a single text node and appends it as the last child of
	/// parent, so output order follows call order. Text nodes are escaped on output, so characters
	/// such as &lt; or &amp; in val do not break the document.
	/// </summary>
	void xmlAppend( XmlDocument doc, XmlElement parent, string name, string val ) {
		XmlElement e = doc.CreateElement( name );	// e.g. <u>
        e.AppendChild( doc.CreateTextNode( val ) ); // e.g. john
        parent.AppendChild( e );
	}

	/// <summary>
	/// Builds the shareable &lt;p&gt; document. It writes public_session_token but not
	/// session_token, and it writes level but not xp, email, serial or platform. The gctf counters
	/// are not written. deserializePublicXML reads every tag written here, so the two must change
	/// together.
	/// </summary>
	public string serializePublicXML() {
		XmlDocument doc = new XmlDocument();
		XmlElement rootE = doc.CreateElement( "p" );
		doc.AppendChild( rootE );
		
		xmlAppend( doc, rootE, "u", username );
		// The session token itself is never passed to xmlAppend.
		xmlAppend( doc, rootE, "pst", public_session_token );
		xmlAppend( doc, rootE, "uid", uid );
		// Level is written as a number so the reader can restore it without the XP table.
		xmlAppend( doc, rootE, "lv", level.ToString() );
		xmlAppend( doc, rootE, "at", accountType );
		xmlAppend( doc, rootE, "npg", nPlays_guard.ToString() );
		xmlAppend( doc, rootE, "npt", nPlays_thief.ToString() );
		xmlAppend( doc, rootE, "nwg", nWins_guard.ToString() );
		xmlAppend( doc, rootE, "nwt", nWins_thief.ToString() );
		
		xmlAppend( doc, rootE, "nps", nPlays_survivor.ToString() );
		xmlAppend( doc, rootE, "npz", nPlays_zombie.ToString() );
		xmlAppend( doc, rootE, "nws", nWins_survivor.ToString() );
		xmlAppend( doc, rootE, "nwz", nWins_zombie.ToString() );
		
		xmlAppend( doc, rootE, "np_ct", nPlays_counterTerr.ToString() );
		xmlAppend( doc, rootE, "nw_ct", nWins_counterTerr.ToString() );
		xmlAppend( doc, rootE, "np_tr", nPlays_terrorist.ToString() );
		xmlAppend( doc, rootE, "nw_tr", nWins_terrorist.ToString() );

		xmlAppend( doc, rootE, "np_tdm_b", nPlays_tdm_blue.ToString() );
		xmlAppend( doc, rootE, "nw_tdm_b", nWins_tdm_blue.ToString() );
		xmlAppend( doc, rootE, "np_tdm_r", nPlays_tdm_red.ToString() );
		xmlAppend( doc, rootE, "nw_tdm_r", nWins_tdm_red.ToString() );

		xmlAppend( doc, rootE, "np_mb_b", nPlays_mb_blue.ToString() );
		xmlAppend( doc, rootE, "nw_mb_b", nWins_mb_blue.ToString() );
		xmlAppend( doc, rootE, "np_mb_r", nPlays_mb_red.ToString() );
		xmlAppend( doc, rootE, "nw_mb_r", nWins_mb_red.ToString() );

		xmlAppend( doc, rootE, "np_soc_b", nPlays_soc_blue.ToString() );
		xmlAppend( doc, rootE, "nw_soc_b", nWins_soc_blue.ToString() );
		xmlAppend( doc, rootE, "np_soc_r", nPlays_soc_red.ToString() );
		xmlAppend( doc, rootE, "nw_soc_r", nWins_soc_red.ToString() );

		xmlAppend( doc, rootE, "np_ig_b", nPlays_ig_blue.ToString() );
		xmlAppend( doc, rootE, "nw_ig_b", nWins_ig_blue.ToString() );
		xmlAppend( doc, rootE, "np_ig_r", nPlays_ig_red.ToString() );
		xmlAppend( doc, rootE, "nw_ig_r", nWins_ig_red.ToString() );

		xmlAppend( doc, rootE, "np_vip_b", nPlays_vip_blue.ToString() );
		xmlAppend( doc, rootE, "nw_vip_b", nWins_vip_blue.ToString() );
		xmlAppend( doc, rootE, "np_vip_r", nPlays_vip_red.ToString() );
		xmlAppend( doc, rootE, "nw_vip_r", nWins_vip_red.ToString() );

		xmlAppend( doc, rootE, "np_ctf_b", nPlays_ctf_blue.ToString() );
		xmlAppend( doc, rootE, "nw_ctf_b", nWins_ctf_blue.ToString() );
		xmlAppend( doc, rootE, "np_ctf_r", nPlays_ctf_red.ToString() );
		xmlAppend( doc, rootE, "nw_ctf_r", nWins_ctf_red.ToString() );

		xmlAppend( doc, rootE, "np_igctf_b", nPlays_igctf_blue.ToString() );
		xmlAppend( doc, rootE, "nw_igctf_b", nWins_igctf_blue.ToString() );
		xmlAppend( doc, rootE, "np_igctf_r", nPlays_igctf_red.ToString() );
		xmlAppend( doc, rootE, "nw_igctf_r", nWins_igctf_red.ToString() );

		xmlAppend( doc, rootE, "np_sl_b", nPlays_sl_blue.ToString() );
		xmlAppend( doc, rootE, "nw_sl_b", nWins_sl_blue.ToString() );
		xmlAppend( doc, rootE, "np_sl_r", nPlays_sl_red.ToString() );
		xmlAppend( doc, rootE, "nw_sl_r", nWins_sl_red.ToString() );

		xmlAppend( doc, rootE, "np_gtdm_b", nPlays_gtdm_blue.ToString() );
		xmlAppend( doc, rootE, "nw_gtdm_b", nWins_gtdm_blue.ToString() );
		xmlAppend( doc, rootE, "np_gtdm_r", nPlays_gtdm_red.ToString() );
		xmlAppend( doc, rootE, "nw_gtdm_r", nWins_gtdm_red.ToString() );
		
		xmlAppend( doc, rootE, "clan", clan );
		xmlAppend( doc, rootE, "rt", rating.ToString() );

		xmlAppend( doc, rootE, "cc", country );	//country- not very useful for privacy purposes as is
		// The avatar goes out as "avt", the tag that deserializePublicXML requires.
		xmlAppend( doc, rootE, "avt", avatarIndex.ToString() );
		
		// InnerXml of the document is the markup of <p> and its children, with no XML declaration
		// since none was added.
		return doc.InnerXml;
	}
	
	/// <summary>
	/// Reads what serializePublicXML writes. u, uid, pst, lv, the guard, thief, survivor and zombie
	/// counters, clan, rt, cc and avt are required. The later counter groups are optional, so input
	/// without them leaves those fields untouched, at -1 on a fresh profile. The gctf counters are
	/// not read.
	/// </summary>
	public void deserializePublicXML( string xmlData ) {
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml( xmlData );

		username = doc.SelectSingleNode("/p/u").InnerText;	
		uid = doc.SelectSingleNode("/p/uid").InnerText;
		public_session_token = doc.SelectSingleNode("/p/pst").InnerText;
		
		// Level comes straight from "lv", and xp is left unchanged.
		level = int.Parse( doc.SelectSingleNode("/p/lv").InnerText );
		//will not be set for users whose last log in was before this was implemented
		if( doc.SelectSingleNode("/p/at") != null ) {
			// Applied only when "at" exists, otherwise the previous accountType stays.
			accountType = doc.SelectSingleNode("/p/at").InnerText;
		}
		
		nPlays_guard = int.Parse( doc.SelectSingleNode("/p/npg").InnerText );
		nPlays_thief = int.Parse( doc.SelectSingleNode("/p/npt").InnerText );
		nWins_guard = int.Parse( doc.SelectSingleNode("/p/nwg").InnerText );
		nWins_thief = int.Parse( doc.SelectSingleNode("/p/nwt").InnerText );

		nPlays_survivor = int.Parse( doc.SelectSingleNode("/p/nps").InnerText );
		nPlays_zombie = int.Parse( doc.SelectSingleNode("/p/npz").InnerText );
		nWins_survivor = int.Parse( doc.SelectSingleNode("/p/nws").InnerText );
		nWins_zombie = int.Parse( doc.SelectSingleNode("/p/nwz").InnerText ); 
	
		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_ct") != null ) {
			// Each optional group is detected by its first tag only. If np_ct exists but np_tr,
			// nw_ct or nw_tr is missing, the call throws partway through the group.
			nPlays_counterTerr = int.Parse( doc.SelectSingleNode("/p/np_ct").InnerText );
			nPlays_terrorist = int.Parse( doc.SelectSingleNode("/p/np_tr").InnerText );
			nWins_counterTerr = int.Parse( doc.SelectSingleNode("/p/nw_ct").InnerText );
			nWins_terrorist = int.Parse( doc.SelectSingleNode("/p/nw_tr").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_tdm_b") != null ) {
			nPlays_tdm_blue = int.Parse( doc.SelectSingleNode("/p/np_tdm_b").InnerText );
			nPlays_tdm_red = int.Parse( doc.SelectSingleNode("/p/np_tdm_r").InnerText );
			nWins_tdm_blue = int.Parse( doc.SelectSingleNode("/p/nw_tdm_b").InnerText );
			nWins_tdm_red = int.Parse( doc.SelectSingleNode("/p/nw_tdm_r").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_mb_b") != null ) {
			nPlays_mb_blue = int.Parse( doc.SelectSingleNode("/p/np_mb_b").InnerText );
			nPlays_mb_red = int.Parse( doc.SelectSingleNode("/p/np_mb_r").InnerText );
			nWins_mb_blue = int.Parse( doc.SelectSingleNode("/p/nw_mb_b").InnerText );
			nWins_mb_red = int.Parse( doc.SelectSingleNode("/p/nw_mb_r").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_soc_b") != null ) {
			nPlays_soc_blue = int.Parse( doc.SelectSingleNode("/p/np_soc_b").InnerText );
			nPlays_soc_red = int.Parse( doc.SelectSingleNode("/p/np_soc_r").InnerText );
			nWins_soc_blue = int.Parse( doc.SelectSingleNode("/p/nw_soc_b").InnerText );
			nWins_soc_red = int.Parse( doc.SelectSingleNode("/p/nw_soc_r").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_ig_b") != null ) {
			nPlays_ig_blue = int.Parse( doc.SelectSingleNode("/p/np_ig_b").InnerText );
			nPlays_ig_red = int.Parse( doc.SelectSingleNode("/p/np_ig_r").InnerText );
			nWins_ig_blue = int.Parse( doc.SelectSingleNode("/p/nw_ig_b").InnerText );
			nWins_ig_red = int.Parse( doc.SelectSingleNode("/p/nw_ig_r").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_vip_b") != null ) {
			nPlays_vip_blue = int.Parse( doc.SelectSingleNode("/p/np_vip_b").InnerText );
			nPlays_vip_red = int.Parse( doc.SelectSingleNode("/p/np_vip_r").InnerText );
			nWins_vip_blue = int.Parse( doc.SelectSingleNode("/p/nw_vip_b").InnerText );
			nWins_vip_red = int.Parse( doc.SelectSingleNode("/p/nw_vip_r").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_ctf_b") != null ) {
			nPlays_ctf_blue = int.Parse( doc.SelectSingleNode("/p/np_ctf_b").InnerText );
			nPlays_ctf_red = int.Parse( doc.SelectSingleNode("/p/np_ctf_r").InnerText );
			nWins_ctf_blue = int.Parse( doc.SelectSingleNode("/p/nw_ctf_b").InnerText );
			nWins_ctf_red = int.Parse( doc.SelectSingleNode("/p/nw_ctf_r").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_igctf_b") != null ) {
			nPlays_igctf_blue = int.Parse( doc.SelectSingleNode("/p/np_igctf_b").InnerText );
			nPlays_igctf_red = int.Parse( doc.SelectSingleNode("/p/np_igctf_r").InnerText );
			nWins_igctf_blue = int.Parse( doc.SelectSingleNode("/p/nw_igctf_b").InnerText );
			nWins_igctf_red = int.Parse( doc.SelectSingleNode("/p/nw_igctf_r").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_sl_b") != null ) {
			nPlays_sl_blue = int.Parse( doc.SelectSingleNode("/p/np_sl_b").InnerText );
			nPlays_sl_red = int.Parse( doc.SelectSingleNode("/p/np_sl_r").InnerText );
			nWins_sl_blue = int.Parse( doc.SelectSingleNode("/p/nw_sl_b").InnerText );
			nWins_sl_red = int.Parse( doc.SelectSingleNode("/p/nw_sl_r").InnerText );
		}

		//COMPATIBILITY with old serialized user objects (no plays stored in game)
		if( doc.SelectSingleNode("/p/np_gtdm_b") != null ) {
			nPlays_gtdm_blue = int.Parse( doc.SelectSingleNode("/p/np_gtdm_b").InnerText );
			nPlays_gtdm_red = int.Parse( doc.SelectSingleNode("/p/np_gtdm_r").InnerText );
			nWins_gtdm_blue = int.Parse( doc.SelectSingleNode("/p/nw_gtdm_b").InnerText );
			nWins_gtdm_red = int.Parse( doc.SelectSingleNode("/p/nw_gtdm_r").InnerText );
		}

		// clan, rt and cc are required again after the optional groups.
		clan = doc.SelectSingleNode("/p/clan").InnerText;	
		rating = int.Parse( doc.SelectSingleNode("/p/rt").InnerText );

		country = doc.SelectSingleNode("/p/cc").InnerText;
		
		// Required here, unlike "ai" in the account loader. A missing node throws after every
		// other field has already been assigned.
		avatarIndex = int.Parse( doc.SelectSingleNode("/p/avt").InnerText );
	}
#endregion

		
#region WEB
	/// <summary>
	/// A coroutine, so it only runs when started through Unity's StartCoroutine. It posts uid and
	/// public_session_token as form fields and then logs the outcome.
	/// </summary>
	IEnumerator verify() {
		WWWForm form = new WWWForm();
		form.AddField( "uid", uid );
		form.AddField( "pst", public_session_token );
		// The form turns this into a POST request, with uid and pst as the posted fields.
		WWW www = new WWW( "https://game-server.example/api/verify", form );
		
		// Yielding the WWW object suspends the coroutine until the request finishes, successfully
		// or not.
		yield return www;

		// Both lines are logged every time. error is null or empty on success, and text holds the
		// response body.
		Debug.Log( "Err: "+www.error );
		Debug.Log( "Text: "+www.text );
	}
#endregion

}
	
}
