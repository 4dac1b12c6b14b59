/*
 * Anchors a mission's 2D UI widget, and an optional extra prefab, to this 3D map point. After the
 * campaign map broadcasts CAMPAIGN_MAP_ENABLED, it fetches the matching widget from
 * CampaignContainerPVE and activates it. Each LateUpdate it then projects the marker's world
 * position from the 3D camera into UI camera space.
 */
using UnityEngine;

public class CampaignMissionMarker : MonoBehaviour {

	[Lanes.Comment("Only valid if >= 0 and overwritten if missionNumberFromChildNum")]
	public int missionNumber;
	[Lanes.ReadOnly, SerializeField] private GameObject ui;
	[Lanes.Comment("Optional. Could be used to place something else other than the mission object")]
	public GameObject prefab;
	[Lanes.ReadOnly, SerializeField] private GameObject placedPrefab;

	public bool missionNumberFromChildNum = true;

	private static Camera mCamera3D;
	/// <summary>
	/// Cached after the first successful lookup; the search runs again while no camera is found.
	/// </summary>
	private static Camera camera3D {
		get {
			if( mCamera3D ) return mCamera3D;
			mCamera3D = InGame.Utils.UnityUtils.FindCameraInLayer(LayerMask.NameToLayer( "Interactive Scenary" ) );
			return mCamera3D;
		}
	}

	private static Camera mCameraUI;
	private static Camera cameraUI {
		get {
			if( mCameraUI ) return mCameraUI;
			mCameraUI = NGUITools.FindCameraForLayer( LayerMask.NameToLayer( "Ui menus" ) );
			return mCameraUI;
		}
	}

	void Awake() {

		if( camera3D && cameraUI ) {

		}

		if( missionNumberFromChildNum ) {
			// The mission number becomes this marker's sibling index, so the third child of its
			// parent gets mission 2.
			for( int i = 0; i < transform.parent.childCount; i++ ) {
				if( transform.parent.GetChild( i ) == transform ) {
					missionNumber = i;
				}
			}
		}

	}

	private bool setup = false;

	void OnEnable() {
		// Listens only until Setup has run once, after which Setup removes the listener itself.
		if( !setup ) {
			Messenger.AddListener( MessengerEventsEnum.CAMPAIGN_MAP_ENABLED, Setup );
		}
	}

	void OnDisable() {
		if( !setup ) {
			Messenger.RemoveListener( MessengerEventsEnum.CAMPAIGN_MAP_ENABLED, Setup );
		}
	}

	void Setup() {

		if( prefab && !placedPrefab )
			placedPrefab = NGUITools.AddChild( CampaignContainerPVE.Instance.gameObject, prefab );

		PlaceUI();

		setup = true;
		Messenger.RemoveListener( MessengerEventsEnum.CAMPAIGN_MAP_ENABLED, Setup );
	}

	void OnDestroy() {
		if( placedPrefab )
			Destroy( placedPrefab );
	}

	void LateUpdate() {
		if( setup )
			PlaceUI();
	}

	void PlaceUI() {
		// Retried every frame until the container has finished creating widgets and returns one
		// for this mission.
		if( missionNumber >= 0 && !ui ) {
			ui = CampaignContainerPVE.Instance.GetMissionObject( missionNumber );
			if( ui )
				ui.SetActive( true );
		}

		if( ( ui && ui.activeInHierarchy ) || ( placedPrefab && placedPrefab.activeInHierarchy ) ) {
			if( camera3D && cameraUI ) {
				var original = transform.position;

				var screenPos = camera3D.WorldToViewportPoint( original );

				// The z value is the distance in front of the UI camera, so ViewportToWorldPoint
				// lands on the UI plane.
				screenPos.z = -cameraUI.transform.position.z;

				var r = camera3D.rect;
				// Maps the 3D camera's viewport into full-screen viewport space; with rect x 0.5
				// and width 0.5, a point at 0.5 ends up at 0.75.
				screenPos.x = r.x + ( screenPos.x * r.width ); // view in Ui camera space also in viewport space
				screenPos.y = r.y + ( screenPos.y * r.height );

				if( ui && ui.activeInHierarchy )
					ui.transform.position = cameraUI.ViewportToWorldPoint( screenPos );

				if( placedPrefab && placedPrefab.activeInHierarchy )
					placedPrefab.transform.position = cameraUI.ViewportToWorldPoint( screenPos );
			}
		}
	}

}
