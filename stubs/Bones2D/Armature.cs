// Stand-in of the Bones2D skeletal-animation runtime (not the vendor's code): the Armature component the game calls.
// Attachments are descendant GameObjects found by name; changing a sprite puts the texture on the attachment's renderer.
using UnityEngine;

namespace Bones2D
{
	public class Armature : MonoBehaviour
	{
		Animator m_animator;

		public Animator animator
		{
			get
			{
				if (m_animator == null)
				{
					m_animator = GetComponent<Animator>();
					if (m_animator == null) m_animator = gameObject.AddComponent<Animator>();
				}
				return m_animator;
			}
		}

		public void ChangeSpriteMesh(string spriteMeshName, Texture texture, Material mat = null, bool isCreateNew = true)
		{
			ChangeTexture(spriteMeshName, texture, mat, isCreateNew);
		}

		public void ChangeSpriteFrame(string spriteFrameName, Texture texture, Material mat = null, bool isCreateNew = true)
		{
			ChangeTexture(spriteFrameName, texture, mat, isCreateNew);
		}

		public GameObject GetAttachmentByName(string name)
		{
			foreach (Transform t in GetComponentsInChildren<Transform>(true))
			{
				if (t != transform && t.name == name) return t.gameObject;
			}
			return null;
		}

		// isCreateNew: the attachment gets its own material, so attachments sharing one keep their textures
		void ChangeTexture(string name, Texture texture, Material mat, bool isCreateNew)
		{
			GameObject attachment = GetAttachmentByName(name);
			if (attachment == null) return;
			Renderer r = attachment.GetComponent<Renderer>();
			if (mat != null) r.sharedMaterial = mat;
			if (isCreateNew && r.sharedMaterial != null) r.sharedMaterial = new Material(r.sharedMaterial);
			r.material.mainTexture = texture;
		}
	}
}
