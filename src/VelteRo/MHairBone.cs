/*
 * Reads a per-hair spring-bone CSV and attaches UnityChan spring components to a model. Create
 * returns null when no file exists for the hair_id; otherwise it keeps the rows in file order.
 * SetSpringBone walks those rows once, adding a SpringManager, SpringCollider objects and
 * SpringBone components under the child found at each row's path, then gives the collected bones
 * to the manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityChan;

namespace VelteRo
{
	public class MHairBone
	{
		private List<One>	list = new List<One>();

		public MHairBone()
		{}

		public static MHairBone	Create(int hair_id)
		{
			byte[] data = Util.LoadCacheFile(FileName.CharaHairBoneCsv(hair_id));
			if (null == data) {
				return null;
			}
			CsvLeader		csv = CsvLeader.Create(data);
			MHairBone	val = new MHairBone();
			for (int i = 0; i < csv.Count(); ++i) {
				val.list.Add(new One(csv, i));
			}
			return val;
		}
		
		public void	SetSpringBone(GameObject obj){
			SpringManager springManager = null;
			List<SpringBone> springBones = new List<SpringBone>();
			Dictionary<string, SpringCollider> colliders = new Dictionary<string, SpringCollider>();
			foreach (var b in list) {
				GameObject go = Util.FindChild( obj , b.path);
				// Rows whose path is not found under obj are skipped. Rows whose script matches
				// none of the three names are also ignored.
				if( null == go ) {
					continue;
				}
				if ("SpringManager" == b.script) {
					SpringManager c = go.AddComponent<SpringManager>();
					c.dynamicRatio = b.dynamic_ratio;
					c.stiffnessForce = b.stiffness_force;
					c.dragForce = b.drag_force;
					// If several rows add a manager, only the last one receives the bones.
					springManager = c;
				} else if ("SpringCollider" == b.script) {
					GameObject cGo = new GameObject();
					cGo.name = b.colliders;
					cGo.transform.SetParent( go.transform , false );
					cGo.transform.localPosition = new Vector3( b.x , b.y , b.z );
					SpringCollider c = cGo.AddComponent<SpringCollider>();
					c.radius = b.radius;
					// Dictionary.Add throws if the same collider name appears twice within one
					// call.
					colliders.Add(b.colliders, c);
				} else if ("SpringBone" == b.script) {
					SpringBone c = go.AddComponent<SpringBone>();
					c.boneAxis = new Vector3( 0f,0f,-1f );
					c.radius = b.radius;
					c.stiffnessForce = b.stiffness_force;
					c.dragForce = b.drag_force;
					//推奨値
					c.springForce = new Vector3( 0f,-0.0001f,0f );
					
					if( b.is_end ) {
						GameObject endGo = new GameObject();
						endGo.name = b.path + "_end";
						endGo.transform.SetParent( go.transform , false );
						endGo.transform.localPosition = new Vector3( b.x , b.y , b.z );
						c.child = endGo.transform;
					}else{
						// Each pass overwrites child, so the bone ends up pointing at its last
						// child transform. With no children, child is left unset.
						foreach (Transform child in go.transform){
							c.child = child;
						}
					}

					// The lookup only sees colliders from earlier rows, so in the CSV a collider
					// row must come before any bone that names it.
					if( string.Empty != b.colliders && colliders.ContainsKey( b.colliders ) ){
						c.colliders = new SpringCollider[1];
						c.colliders[0] = colliders [b.colliders];
					}else{
						c.colliders = new SpringCollider[0];
					}
					springBones.Add(c);
				}
			
			}

			if (null != springManager) {
				// The bones are copied in CSV row order.
				springManager.springBones = new SpringBone[springBones.Count];
				for (int i = 0; i < springBones.Count; i++){
					springManager.springBones[i] = springBones [i];
				}
			}
		}
		
		private class	One
		{
			public One(CsvLeader csv, int line)
			{
				path               = csv.GetString(line , "path");
				script               = csv.GetString(line , "script");
				dynamic_ratio = csv.GetFloat(line ,"dynamic_ratio");
				stiffness_force = csv.GetFloat(line ,"stiffness_force");
				drag_force = csv.GetFloat(line ,"drag_force");
				radius = csv.GetFloat(line ,"radius");
				colliders               = csv.GetString(line , "colliders");
				is_end = csv.GetBool(line ,"is_end");
				x = csv.GetFloat(line ,"x");
				y = csv.GetFloat(line ,"y");
				z = csv.GetFloat(line ,"z");
			}
			
			public string				path { get; private set; }
			public string				script { get; private set; }
			public float				dynamic_ratio { get; private set; }
			public float				stiffness_force { get; private set; }
			public float				drag_force { get; private set; }
			public float				radius { get; private set; }
			public string				colliders { get; private set; }
			public bool 				is_end { get; private set; }
			public float				x { get; private set; }
			public float				y { get; private set; }
			public float				z { get; private set; }
		}
	}
}
