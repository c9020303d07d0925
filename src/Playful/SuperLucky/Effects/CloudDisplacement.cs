/*
 * Supplies a tiling 3D Worley noise texture as the global _WorleyNoiseTex. A serialized or
 * resource-loaded Texture3D is used when present. Otherwise, ticking _generateNewNoise runs
 * GenerateNoise, which fills a 3D RenderTexture on the GPU or computes a Texture3D on the CPU, as
 * _useComputeShader chooses. Update republishes the texture every frame, in edit mode too.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;

using Playful.Unity.Debug;

namespace Playful.SuperLucky.Effects
{

[ExecuteInEditMode]
public class CloudDisplacement : MonoBehaviour 
{
	[SerializeField] private Texture3D 		_worleyNoiseBuffer;
	
	[SerializeField] private bool			_saveTexture = false;
	[SerializeField] private bool			_generateNewNoise = false;
	
	[ SerializeField ] private ComputeShader  	_computeShader;

	[ SerializeField ] private RenderTexture	_worleyNoiseBufferCompute;
	
	[ SerializeField ] private int 				_worleyTexSize = 64;		// We will use cube textures
	
	[ SerializeField ] private int 				_numCells = 6;
	
	[ SerializeField ] private bool				_useComputeShader = true;
	
	private int _kernel;

	public bool UseComputeShader
	{
		get { return _useComputeShader; }
	}
	
	#region MonoBehaviour
	
	void Start() 
	{
		if (_worleyNoiseBuffer == null)
		{
			// The path is only logged; loading goes through Resources by name.
			string path = "Assets/SuperLucky/Art/Resources/WorelyNoise";
			UnityEngine.Debug.Log(path);
			_worleyNoiseBuffer = Resources.Load("WorelyNoise", typeof(Texture3D)) as Texture3D;
		}
	}
	
	private IEnumerator DelayNoiseGeneration()
	{
		yield return new WaitForSeconds( 0.01f );
		GenerateNoise(); 
	}
	
	void Update() 
	{
		// Acts as a one-shot button: it is cleared before generating, so each tick runs generation
		// once.
		if (_generateNewNoise) 
		{
			_generateNewNoise = false;			
			GenerateNoise();
		}
		
		// A Texture3D takes precedence over the compute-generated texture when both exist.
		if ( _worleyNoiseBuffer )
		{
			Shader.SetGlobalTexture( "_WorleyNoiseTex", _worleyNoiseBuffer );
		}
		else if ( _worleyNoiseBufferCompute )
		{
			Shader.SetGlobalTexture( "_WorleyNoiseTex", _worleyNoiseBufferCompute );
		}
	}
	
	#endregion
	
	#region Noise Generation
	
	void GenerateNoise() 
	{
		if ( UseComputeShader )
		{
			CreateWorleyNoiseCompute();
		}
		else
		{
			CreateWorleyNoise();
		}
	}
	
	/// <summary>
	/// Frees whatever texture exists, then creates the one the current mode writes to.
	/// DestroyImmediate is used outside play mode because Destroy is not allowed in the editor.
	/// </summary>
	void ResetTexture()
	{
		if ( _worleyNoiseBuffer )
		{
			if ( Application.isPlaying )
			{
				Destroy( _worleyNoiseBuffer );
			}
			else
			{
				DestroyImmediate( _worleyNoiseBuffer );
			}
		}

		if ( _worleyNoiseBufferCompute )
		{
			_worleyNoiseBufferCompute.Release();
			_worleyNoiseBufferCompute = null;
		}
		
		if ( UseComputeShader )
		{			
			
			// A size³ volume with random write enabled so the compute kernel can write into it.
			_worleyNoiseBufferCompute = new RenderTexture( _worleyTexSize, _worleyTexSize, 0 );
			_worleyNoiseBufferCompute.dimension			= UnityEngine.Rendering.TextureDimension.Tex3D;
			_worleyNoiseBufferCompute.volumeDepth 		= _worleyTexSize;
			_worleyNoiseBufferCompute.format 			= RenderTextureFormat.ARGB2101010;
			_worleyNoiseBufferCompute.wrapMode 			= TextureWrapMode.Repeat;
			_worleyNoiseBufferCompute.autoGenerateMips 	= false;
			_worleyNoiseBufferCompute.filterMode		= FilterMode.Trilinear;
			_worleyNoiseBufferCompute.enableRandomWrite = true;
			
			_worleyNoiseBufferCompute.Create();
		}
		else
		{
			_worleyNoiseBuffer 						= new Texture3D(_worleyTexSize, _worleyTexSize, _worleyTexSize, TextureFormat.ARGB32, true);
			_worleyNoiseBuffer.filterMode			= FilterMode.Bilinear;
			_worleyNoiseBuffer.wrapMode 			= TextureWrapMode.Repeat;
		}
	}
		
	#region GPU
	
	private void CreateWorleyNoiseCompute()
	{
		if ( !_computeShader )
		{
			DebugPlayful.LogError( "No compute shader selected" );
			return;
		}
		
		ResetTexture();
		
		_kernel = _computeShader.FindKernel( "CSWorleyNoise" );

		_computeShader.SetVector( "rtSize", 	new Vector3( _worleyTexSize, _worleyTexSize, _worleyTexSize ) ); 
		_computeShader.SetInt( 	"numCells", 	_numCells );
		
		_computeShader.SetTexture( _kernel, "Result", _worleyNoiseBufferCompute );
		// Dispatches 8 thread groups on each axis. The threads per group come from the kernel's
		// declaration, and the two multiplied must reach _worleyTexSize on each axis for the whole
		// volume to be written.
		_computeShader.Dispatch( _kernel, 8, 8, 8 );
	
		Shader.SetGlobalTexture( "_WorleyNoiseTex", _worleyNoiseBufferCompute ); 
	}
	#endregion
	
	#region CPU
	/// <summary>
	/// Wraps the cell coordinate into 0.._numCells, so cell _numCells hashes like cell 0 and the
	/// noise tiles. The nested sine-and-fraction steps yield one pseudo-random value in [0, 1) per
	/// cell.
	/// </summary>
	private float noise3d( Vector3 _p )
	{
		_p.x = Mathf.Repeat( _p.x, _numCells );
		_p.y = Mathf.Repeat( _p.y, _numCells );
		_p.z = Mathf.Repeat( _p.z, _numCells );
		
		return Mathf.Repeat( Mathf.Sin( Mathf.Repeat( ( Mathf.Sin( Mathf.Repeat( Mathf.Sin( _p.x )*4313.1333f, 1.0f ) + _p.y )*3131.0012f ), 1.0f ) + _p.z )*3568.1567f, 1.0f );
	}
	
	/// <summary>
	/// Checks the 27 cells around floor(p). Each cell's feature point is its corner shifted by the
	/// same hashed amount on all three axes. Returns the cosine of the nearest distance: 1 at a
	/// feature point and smaller further away.
	/// </summary>
	private float worley3d( Vector3 _p )
	{
		float minDist = 100f;
		
		for ( int zOffset = -1; zOffset <= 1; ++zOffset )
		{
			for( int yOffset = -1; yOffset <= 1; ++yOffset )
			{
				for( int xOffset = -1; xOffset <= 1; ++xOffset )
				{
					Vector3 position 		= new Vector3( Mathf.Floor( _p.x), Mathf.Floor( _p.y ), Mathf.Floor( _p.z ) ) + new Vector3( xOffset, yOffset, zOffset );
					float XYZOffset 		= noise3d( position );
					
					Vector3 diff 			= _p - position - new Vector3(XYZOffset,XYZOffset,XYZOffset);
					float dist 				= diff.magnitude;
					
					if ( dist < minDist )
					{
						minDist = dist;
					}
				}
			}
		}
		
		return Mathf.Cos( minDist );
	}
	
	private void CreateWorleyNoise()
	{
		int textureDimension  		= _worleyTexSize;
		float curTextureCoordinate 	= 1.0f / textureDimension;
		
		ResetTexture();
				
		// Filled with x fastest, then y, then z, the layout Texture3D.SetPixels expects.
		Color[] colorArray = new Color[ textureDimension * textureDimension * textureDimension ];
		
		float cellSize 	= 1.0f / ( textureDimension - 1 );
		
		int arrayIndex	= 0;
		Color colorBuffer = Color.white;
		for( int z = 0; z < textureDimension; ++z )
		{
			for( int y = 0; y < textureDimension; ++y )
			{
				for( int x = 0; x < textureDimension; ++x, ++arrayIndex )
				{
					Vector3 curCoord 	= new Vector3( x, y, z );
					// Maps a texel into cell space: with size 64 and 6 cells, x = 32 becomes 32 /
					// 64 × 6 = 3.0.
					float inWorleyNoise = worley3d( curCoord * curTextureCoordinate * _numCells );
					
					colorBuffer.a = inWorleyNoise;
					colorBuffer.r = inWorleyNoise;
					colorBuffer.g = inWorleyNoise;
					colorBuffer.b = inWorleyNoise;
					colorArray[ arrayIndex ] = colorBuffer;
				}
			}
		}
		
		_worleyNoiseBuffer.SetPixels( colorArray );
		_worleyNoiseBuffer.Apply();
		
		Shader.SetGlobalTexture( "_WorleyNoiseTex", _worleyNoiseBuffer );
	}
	#endregion
	
	#endregion
}

}
