/*
 * Loads the texture at the stored path into the attached UITexture each time the component is
 * enabled and each time the path is assigned.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class UITextureAutoSetter : MonoBehaviour {
	
	[SerializeField]
	string _texturePath;
	public string TexturePath{ 
		get{ return _texturePath;} 
		set {
			_texturePath = value;
			SetTexture();
		}
	}

	void	OnEnable( )
	{
		SetTexture( );
	}
	
	void	SetTexture( )
	{
		UITexture texture = GetComponent<UITexture>( );
		if( texture )
		{	
			BuilderFactory.Instance.HandyBuild( texture , _texturePath , null , true , true , string.Empty );
		}
	}
}
