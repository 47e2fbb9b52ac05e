/*
 * Declares the callback signatures shared across the IXNOTOR namespace, plus two small value
 * structs. Action delegates carry a string-keyed dictionary of objects. Result delegates carry
 * typed lists, sometimes with a CNavigControlInfo. Several select delegates are paired with a
 * parameterless close delegate. Nothing here holds state or runs logic; these types only fix the
 * shapes that callers and handlers must agree on.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IXNOTOR
{
	/// <summary>
	/// Holds latitude and longitude as two public float fields, with no range checks.
	/// </summary>
	public struct LocationInfoExt
	{
		public float latitude;
		public float longitude;
	}

	/// <summary>
	/// Pairs a UnitySlippyMap marker with a dfLabel; in a default-constructed value both references
	/// are null.
	/// </summary>
	public struct MarkerInfo
	{
		public UnitySlippyMap.Marker marker;
		public dfLabel rankLabel;
	}

	public delegate void WebRequestDelegate( WebRequest webRequest, string returnedString );

	public delegate void OnOrientationChangedEvent();

	//Director
	public delegate void LocationResultDelegate( List<CDataRemoteLocation> channel);
	public delegate void SoundLibraryResultDelegate(
		List<CDataSoundLibrary> sounds,
		CNavigControlInfo controlInfo );
	/// <summary>
	/// The leading action string lets one handler branch on which operation produced the list.
	/// </summary>
	public delegate void SoundCourseResultDelegate(
		string action,
		List<CDataSoundCourse> soundCourse,
		CNavigControlInfo controlInfo );

	public delegate void SoundCoursePanelDelegate(
		CDataSoundCourse soundCourse );

	/// <summary>
	/// The parameter defaults to null, so code holding this delegate may invoke it with no
	/// argument, and the handler must accept null.
	/// </summary>
	public delegate void UserResultDelegate(List<CDataUser> user = null);

	public delegate void UserParametersResultDelegate(CDataUserParameters parameters = null);

	public delegate void UserParametersPanelDelegate(CDataUserParameters userParameters);

	public delegate void UserParametersDelegate();

	public delegate void UserBasicDelegate();

	public delegate void PlayListResultDelegate(
		CDataGeoSoundPlayList playList);

	public delegate void UserContactResultDelegate( List<CDataUser> user, CNavigControlInfo controlInfo );

	public delegate void SharedGeoSoundSelectDelegate( CDataMonoGeoSound geoSound );

	public delegate void SharedGeoSoundCloseDelegate( );

	public delegate void UserContactSelectDelegate( CDataMonoUser user );

	public delegate void UserContactCloseDelegate( );

	/// <summary>
	/// The dictionary payload means keys and value types are not checked at compile time, so each
	/// handler must look up and cast values itself.
	/// </summary>
	public delegate void UserContactActionDelegate(
		Dictionary<string, object> j );

	public delegate void UserActionDelegate(
		Dictionary<string, object> j );

	public delegate void UserParametersActionDelegate(
		Dictionary<string, object> j );

	public delegate void UserFavoritesActionDelegate(
		Dictionary<string, object> j );

	public delegate void UserHistoryActionDelegate(
		Dictionary<string, object> j );

	public delegate void SoundLibraryActionDelegate(
		Dictionary<string, object> j );

	public delegate void SoundSelectDelegate( CDataMonoSoundLibrary sound );

	public delegate void SoundCourseActionDelegate(
		string action,
		Dictionary<string, object> j );

	public delegate void LocationActionDelegate(
		string action,
		Dictionary<string, object> j );

	public delegate void PlayListActionDelegate(
		Dictionary<string, object> j );

	public delegate void SelectImageDelegate( string pathToFile );

	public delegate void CallBackSetCode( string code );

	public delegate void ChannelActionDelegate(
		Dictionary<string, object> j );

	public delegate void ChannelResultDelegate( List<CDataChannel> channels );

	public delegate void ChannelSelectDelegate( CDataMonoChannel channel );

	public delegate void ChannelCloseDelegate( );

	public delegate void DictionaryResultDelegate( List<CDataDictionary> entries );

	public delegate void GeoSoundActionDelegate(
		string action,
		Dictionary<string, object> j );

	public delegate void GeoSoundResultDelegate(
		string action,
		List<CDataGeoSound> geoSounds,
		CNavigControlInfo controlInfo );

	public delegate void GeoSoundGroupResultDelegate( );

	public delegate void GeoSoundSelectDelegate( CDataMonoGeoSound geoSound );

	public delegate void GeoSoundCloseDelegate( );

	public delegate void GeoSoundPanelDelegate( CDataGeoSound geoSound );

	public delegate void SwipeDelegate( );

	public delegate void DragDelegate( float offsetX );

	/// <summary>
	/// Groups arrive in a string-keyed dictionary rather than a list, so no two groups can share a
	/// key.
	/// </summary>
	public delegate void GroupResultDelegate(
		string action,
		Dictionary<string, CDataGroup> groups );

	public delegate void GeoSoundPictureResultDelegate(
		string action,
		List<CDataGeoSoundPicture> pictures );
}
