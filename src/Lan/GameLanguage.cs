/*
 * Shows a first-run language picker built with NGUI. SelectedLanguage is true when no language is
 * saved yet under the region's PlayerPrefs key. The IsShowSeleceGameLanguage coroutine reads the
 * language list from Config.xml in StreamingAssets and the display strings from LanConfig.xml into
 * lanConfig. It builds the picker only when more than one language is listed. Clicking a language
 * switches to a confirmation view, cancel returns to the list, and confirm maps the shown text
 * back to its key, saves it to PlayerPrefs and destroys the picker.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace Lan{
	public class GameLanguage: UnityEngine.MonoBehaviour {
		
		static GameLanguage _instance =null;
		public static GameLanguage Instance{
			get{
				if(ReferenceEquals(_instance, null)){
					_instance = new GameLanguage();
				}
				return _instance;
			}
		}

		private UnityEngine.Transform tipsTr;
		private UnityEngine.Transform sureTipsTr;
		private UnityEngine.Transform chooseLanTrans;
		private UnityEngine.Transform parent;
		private UnityEngine.Transform nextBtn;
		private UnityEngine.Transform currentLan;
		private UILabel _lanText;
		private UnityEngine.Transform PreviousBtn;

		private const string btnTextureName = "button";
		private const string tipsTexturename = "tittle";
		private string[] gameLan;
		/// <summary>
		/// {0} is the region name, so the Taiwan region gives "area_Taiwan_prefs_key";
		/// Updatelanguage reads the same format.
		/// </summary>
		private const string KLanguagePrefsKeyFormat = "area_{0}_prefs_key";
		/// <summary>
		/// XPath to the propertyNode whose value attribute holds the separated list of language
		/// keys.
		/// </summary>
		private const string lanTag = "/Param/node[@name=\"Root\"]/node[@name=\"Localize\"]/Property/propertyNode[@name=\"languages\"]";

		private string tips = string.Empty;
		private string sureTips = string.Empty;
		private string sureBtnText = string.Empty;
		private string cancelBtnText = string.Empty;
		private UnityEngine.Vector2 btnSize = new UnityEngine.Vector2(200,50);
		private UnityEngine.Vector2 tipsSize = new UnityEngine.Vector2(300, 80);
		private UnityEngine.Vector2 sureTipsSize = new UnityEngine.Vector2(550,85);
		public static bool selectLanguageSuccess = false;

		private Dictionary<string,string> lanConfig = new Dictionary<string, string>();

		
		//进入游戏是否要显示选择语言界面
		public bool SelectedLanguage(){
			string key = string.Format(KLanguagePrefsKeyFormat,Raldania.Start.LocaleY.DistributionRegion.Taiwan.ToString());
			// True means nothing is saved yet, that is, the picker should be shown.
			return string.IsNullOrEmpty (UnityEngine.PlayerPrefs.GetString (key));
		}

		public IEnumerator IsShowSeleceGameLanguage(){
			string configXmlPath = UnityEngine.Application.streamingAssetsPath+"/Config.xml";
			string lanConfigXmlPath = UnityEngine.Application.streamingAssetsPath+"/LanConfig.xml";
			UnityEngine.WWW www = new UnityEngine.WWW(configXmlPath);
			yield return www;
			if(www.isDone){
				if(string.IsNullOrEmpty(www.error)){
					if(www.bytes != null && www.bytes.Length>0){
						System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
						// A null resolver stops the XML loader from fetching external DTDs or
						// entities.
						xmldoc.XmlResolver = null;
						xmldoc.Load(new MemoryStream(www.bytes));
						XmlNode lansNode = xmldoc.SelectSingleNode(lanTag);
						if(lansNode != null){
							string itemValue = lansNode.Attributes["value"].Value;
							// Splits on comma, semicolon or space, so "a,b" gives two keys.
							// Back-to-back separators yield empty entries, which also count toward
							// Length.
							gameLan = itemValue.Split(new char[3]{',',';',' '});
							UnityEngine.WWW wwwLanConfig = new UnityEngine.WWW(lanConfigXmlPath);
							yield return wwwLanConfig;
							if(wwwLanConfig.isDone){
								if(string.IsNullOrEmpty(wwwLanConfig.error)){
									// If LanConfig.xml fails to load, lanConfig stays empty and
									// the label lookups below find nothing.
									LoadLanConfig(wwwLanConfig.bytes);
								}
							}
							if(gameLan.Length >1){
								LoadSelectLanUI();
							}
						}
					}
				}
			}
		}

		void LoadLanConfig(byte[] bytes){
			System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(new MemoryStream(bytes));
			// Builds a path such as "/lan_info/Taiwan" for the region-specific block.
			string region_node = string.Format("/lan_info/{0}",Raldania.Start.LocaleY.DistributionRegion.Taiwan.ToString());

			System.Xml.XmlNodeList PublicNodeList = xmlDoc.SelectNodes("/lan_info/lan");
			System.Xml.XmlNodeList PrivateNodeList = xmlDoc.SelectNodes(region_node);
			// Only the first match of each query is read, and both blocks must exist. Region
			// entries go in first and duplicates are skipped, so a region value overrides the
			// shared /lan_info/lan value with the same name.
			foreach (XmlNode node in PrivateNodeList[0]) {
				string key = node.Name;
				string value = node.InnerText;
				string outlanKeyValue = string.Empty;
				if(!lanConfig.TryGetValue(key,out outlanKeyValue)){
					lanConfig.Add (key,value);
				}
			}
			foreach (XmlNode node in PublicNodeList[0]) {
				string key = node.Name;
				string value = node.InnerText;
				string outlanKeyValue = string.Empty;
				if(!lanConfig.TryGetValue(key,out outlanKeyValue)){
					lanConfig.Add (key,value);
				}
			}

		}
		void LoadSelectLanUI(){
			InitString();
			// Nothing is built if the prefab is missing from Resources.
			UnityEngine.GameObject orgGo = UnityEngine.Resources.Load("Default/UI/SelectGameLanguage") as UnityEngine.GameObject;
			if(orgGo != null){
				UIRoot curRoot = orgGo.GetComponent<UIRoot>();
				// The UIRoot handed to GameStart comes from the prefab asset, not from the
				// instance made on the next line.
				Raldania.Start.GameStart.Instance.SetUIRoot(curRoot);
				UnityEngine.GameObject UILan = UnityEngine.Object.Instantiate(orgGo) as UnityEngine.GameObject;
				UILan.name = "SelectGameLanguage";
				InitUI(UILan);
				OnClick (UILan);
				for(int i =0;i< gameLan.Length;++i){
					// Each button is a clone of the hidden CurrentLanguage template, stacked 58
					// units apart: index 0 at y = -58, index 1 at -116.
					UnityEngine.GameObject lanBtn= UnityEngine.Object.Instantiate(currentLan.gameObject,parent) as UnityEngine.GameObject;
					UITexture texture = lanBtn.AddComponent<UITexture>();
					SetTexture(texture,btnSize,btnTextureName);
					lanBtn.transform.localPosition = UnityEngine.Vector3.zero+new UnityEngine.Vector3(0,-58* (i+1),0);
					lanBtn.transform.GetComponent<UILabel>().text = GetLanguageText(gameLan[i]);
					lanBtn.gameObject.SetActive(true);
					// lanBtn is declared inside the loop, so each handler reads its own button's
					// label. It copies that label into currentLan, switches to the confirmation
					// view and fills the sureTips format with the chosen text.
					UIEventListener.Get(lanBtn).onClick = delegate(UnityEngine.GameObject o) {
						string changeLanText = lanBtn.transform.GetComponent<UILabel>().text;
						currentLan.GetComponent<UILabel>().text = changeLanText;
						SetGameObjActivity (false);
						sureTipsTr.GetComponent<UILabel>().text = string.Format (sureTips,changeLanText);
					};
				}
			}
		}


		void InitUI(UnityEngine.GameObject selectLan){
			
			// All these child paths must exist in the prefab; a missing one returns null and
			// throws when it is used below.
			tipsTr = NGUITools.FindChild(selectLan.transform, "lan/ChooseGameLanguage/Tips");
			sureTipsTr = NGUITools.FindChild(selectLan.transform, "lan/ChooseGameLanguage/SureTips");
			chooseLanTrans = NGUITools.FindChild(selectLan.transform, "lan/ChooseGameLanguage");
			parent = NGUITools.FindChild(selectLan.transform, "lan/ChooseGameLanguage/AllLanguages");
			nextBtn = NGUITools.FindChild(selectLan.transform, "lan/NextBtn");
			currentLan = NGUITools.FindChild(selectLan.transform, "lan/ChooseGameLanguage/CurrentLanguage");
			PreviousBtn = NGUITools.FindChild(selectLan.transform, "lan/PreviousBtn");
			UITexture texture1 = PreviousBtn.gameObject.AddComponent<UITexture>();
			UITexture texture2 = nextBtn.gameObject.AddComponent<UITexture>();
			SetTexture(texture1,btnSize,btnTextureName);
			SetTexture(texture2,btnSize,btnTextureName);
			SetTexture(tipsTr.gameObject.AddComponent<UITexture>(),tipsSize,tipsTexturename);
			SetTexture(sureTipsTr.gameObject.AddComponent<UITexture>(),sureTipsSize,tipsTexturename);
			tipsTr.GetComponent<UILabel>().text = tips;

			nextBtn.Find("NextBtnLabel").GetComponent<UILabel>().text = sureBtnText;
			PreviousBtn.Find("CancelBtnLabel").GetComponent<UILabel>().text = cancelBtnText;
			// The first listed language is preselected, so the confirm text and the current label
			// start on gameLan[0].
			sureTipsTr.GetComponent<UILabel>().text = string.Format (sureTips,GetLanguageText(gameLan[0]));

			_lanText = currentLan.GetComponent<UILabel>();
			_lanText.text = GetLanguageText(gameLan[0]);
			// Starts in the list view. The template stays hidden, but its label (_lanText) keeps
			// the chosen text for the confirm handler.
			SetGameObjActivity (true);
			currentLan.gameObject.SetActive(false);
		}

		void InitString(){
			if (lanConfig != null) {
				lanConfig.TryGetValue ("title", out tips);
				// TryGetValue writes null on a miss, and sureTips is later used as a format
				// string, where null would throw. It is therefore reset to empty.
				if(!lanConfig.TryGetValue ("tips", out sureTips)) sureTips = string.Empty;
				lanConfig.TryGetValue ("btn_sure", out sureBtnText);
				lanConfig.TryGetValue ("btn_cancel", out cancelBtnText);
			}
		}

		void OnClick(UnityEngine.GameObject selectLan){

			// Cancel returns from the confirmation view to the language list.
			UIEventListener.Get(PreviousBtn.gameObject).onClick = delegate(UnityEngine.GameObject o) {
				SetGameObjActivity (true);
			};

			UIEventListener.Get(nextBtn.gameObject).onClick = delegate(UnityEngine.GameObject o) {
				// The flag is set even when the text maps back to no key and nothing is saved.
				selectLanguageSuccess = true;
				string lanKey = GetLan(_lanText.text);
				if(!string.IsNullOrEmpty(lanKey)){
					UnityEngine.PlayerPrefs.SetString(string.Format (KLanguagePrefsKeyFormat,Raldania.Start.LocaleY.DistributionRegion.Taiwan.ToString()), GetLan(_lanText.text));
					UnityEngine.PlayerPrefs.Save();
				}
				UnityEngine.Object.Destroy(selectLan);
			};
		}

		void SetTexture(UITexture texture, UnityEngine.Vector2 vec, string textureName){
			if (texture != null) {
				texture.mainTexture = UnityEngine.Resources.Load<UnityEngine.Texture>(string.Format ("Default/Texture/{0}",textureName));
				texture.width = (int)vec.x;
				texture.height = (int)vec.y;
				texture.color = UnityEngine.Color.white;
			}
		}

		/// <summary>
		/// true shows the list view (title tips and language buttons); false shows the confirmation
		/// view (buttons and sureTips). The two never show together.
		/// </summary>
		void SetGameObjActivity(bool enable){
			tipsTr.gameObject.SetActive(enable);
			parent.gameObject.SetActive(enable);
			nextBtn.gameObject.SetActive(!enable);
			PreviousBtn.gameObject.SetActive(!enable);
			sureTipsTr.gameObject.SetActive (!enable);
		}

		string GetLanguageText(string lan){
			string outString = string.Empty;
			if (lanConfig != null) {
				// On a miss, TryGetValue sets outString to null, so an unknown key returns null
				// rather than empty.
				lanConfig.TryGetValue (lan, out outString);
			}
			return outString;
		}

		string GetLan(string lanText){
			string lanKey = string.Empty;
			// Reverse lookup by display text over every entry. If several keys share the text, the
			// last one enumerated wins; no match returns empty.
			foreach(KeyValuePair<string,string> kv in lanConfig){
				if(kv.Value == lanText){
					lanKey = kv.Key;
				}
			}
			return lanKey;
		}
	}
}
