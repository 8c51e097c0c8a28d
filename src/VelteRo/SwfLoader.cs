/*
 * Loads the LWF file at swfFilepath on Start, using the mesh renderer when additional color is
 * enabled.
 */
using UnityEngine;
using LWF;

namespace VelteRo {
	public class SwfLoader : LWFObject {
		[SerializeField] private string	swfFilepath;
		[SerializeField] private bool 	useAdditionalColor;
		[SerializeField] private bool 	isLoop;
		[SerializeField] private int 	loopStFrame;

		private void Start() {
			if ( this.useAdditionalColor ) {
				this.UseDrawMeshRenderer();
			}
			this.Load(
				this.swfFilepath
				, null
				, string.Empty
				, 0f
				, 1f
				, 0
				, null
				, null
				, true
				, this.useAdditionalColor
			);
			// At FINISH_LWF the root movie either jumps to loopStFrame and plays on, or stops.
			this.SetEventHandler(
				"FINISH_LWF"
				, ( movie, button ) => {
					if ( this.isLoop ) {
						this.GotoAndPlayMovie( "_root", this.loopStFrame );
					} else {
						this.StopMovie( "_root", false );
					}
				}
			);
		}
	}
}
