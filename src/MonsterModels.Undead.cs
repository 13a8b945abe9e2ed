/*
 * Four private builders, Ghoul, Rotter, Abomination and Wraith, each turn a root Transform and a
 * MonsterDef into a CharacterModel. Each one first gets a model from Skeleton and derives its
 * shades from d.color, d.color2 and d.fx. It then sets the localPosition of the head, arms, hands
 * and legs and decorates the torso, hips, head and limbs through B, BR or AbomBox calls. Rotter,
 * Abomination and Wraith also attach an EmberFx to the model's root GameObject. Each returns the
 * same model object that Skeleton produced.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SelvaNex;

public static partial class MonsterModels
{
	private static CharacterModel Ghoul(Transform root, MonsterDef d)
	{
		// Everything below hangs off the transforms of this returned model, so it must exist
		// before any part is attached or positioned.
		CharacterModel characterModel = Skeleton(root, 0.72f);
		Color color = d.color;
		// Color.Lerp toward black at 0.4 keeps 60% of each channel, so a red channel of 0.5
		// becomes 0.3; alpha is pulled toward black's alpha of 1.
		Color color2 = Color.Lerp(color, Color.black, 0.4f);
		Color color3 = d.color2;
		Transform torso = characterModel.torso;
		B(characterModel.hips, Vector3.zero, new Vector3(0.36f, 0.16f, 0.24f), color2);
		B(characterModel.hips, new Vector3(0f, -0.1f, 0.12f), new Vector3(0.3f, 0.14f, 0.03f), C("3a3028"));
		B(torso, new Vector3(0f, 0.22f, 0.08f), new Vector3(0.42f, 0.4f, 0.32f), color);
		B(torso, new Vector3(0f, 0.46f, 0.18f), new Vector3(0.48f, 0.24f, 0.38f), color);
		// Six steps of +0.07 in y and +0.04 in z run the offsets from (0, 0.16, -0.1) up to (0,
		// 0.51, 0.1), a rising diagonal along the torso's back.
		for (int i = 0; i < 6; i++)
		{
			B(torso, new Vector3(0f, 0.16f + (float)i * 0.07f, -0.1f + (float)i * 0.04f), new Vector3(0.07f, 0.06f, 0.08f), Bone);
		}
		// Three entries at x 0.21, with y at 0.2, 0.28 and 0.36, all share the same thin size
		// vector.
		for (int j = 0; j < 3; j++)
		{
			B(torso, new Vector3(0.21f, 0.2f + (float)j * 0.08f, 0.12f), new Vector3(0.02f, 0.035f, 0.2f), Bone);
		}
		B(torso, new Vector3(0.18f, 0.28f, 0.1f), new Vector3(0.05f, 0.24f, 0.22f), color3);
		B(torso, new Vector3(-0.12f, 0.36f, 0.25f), new Vector3(0.12f, 0.08f, 0.02f), color3);
		// The head is moved before its parts are attached, and those parts are given relative to
		// the head transform.
		characterModel.head.localPosition = new Vector3(0f, 0.58f, 0.38f);
		Transform head = characterModel.head;
		B(head, new Vector3(0f, 0.02f, 0.02f), new Vector3(0.32f, 0.3f, 0.4f), color);
		B(head, new Vector3(0f, 0.12f, 0f), new Vector3(0.28f, 0.1f, 0.38f), color2);
		B(head, new Vector3(0f, -0.12f, 0.08f), new Vector3(0.36f, 0.1f, 0.36f), color2);
		// k runs from -3 to 3, giving seven x offsets from -0.135 to 0.135 in steps of 0.045,
		// centred on the face.
		for (int k = -3; k <= 3; k++)
		{
			B(head, new Vector3((float)k * 0.045f, -0.06f, 0.26f), new Vector3(0.025f, 0.06f, 0.02f), C(""));
		}
		// The factors -1 and 1 mirror each entry across x, so one loop body serves both sides. The
		// BR call also mirrors its angle argument to -25 and 25.
		float[] array = new float[2] { -1f, 1f };
		foreach (float num in array)
		{
			B(head, new Vector3(num * 0.08f, 0.06f, 0.225f), new Vector3(0.08f, 0.05f, 0.02f), Hole);
			// This sits at z 0.235, 0.01 in front of the Hole entry at 0.225, and passes glow:
			// true with d.fx.
			B(head, new Vector3(num * 0.08f, 0.06f, 0.235f), new Vector3(0.04f, 0.03f, 0.01f), d.fx, glow: true);
			BR(head, new Vector3(num * 0.18f, 0.08f, -0.02f), new Vector3(0.04f, 0.1f, 0.16f), color, 0f, num * 25f, 0f);
		}
		B(head, new Vector3(0.04f, -0.2f, 0.24f), new Vector3(0.03f, 0.12f, 0.03f), d.fx, glow: true);
		characterModel.armL.localPosition = new Vector3(-0.3f, 0.48f, 0.2f);
		characterModel.armR.localPosition = new Vector3(0.3f, 0.48f, 0.2f);
		// Both arms get identical upper, joint and lower entries. Only the localPositions set just
		// above tell the two sides apart.
		Transform[] array2 = new Transform[2] { characterModel.armL, characterModel.armR };
		foreach (Transform transform in array2)
		{
			B(transform, new Vector3(0f, -0.2f, 0f), new Vector3(0.11f, 0.4f, 0.11f), color);
			B(transform, new Vector3(0f, -0.4f, 0f), new Vector3(0.12f, 0.07f, 0.12f), color2);
			B(transform, new Vector3(0f, -0.58f, 0.02f), new Vector3(0.1f, 0.36f, 0.1f), color);
		}
		// Both hands get the same local offset of -0.78 in y, which works because each hand sits
		// under its own arm transform.
		characterModel.handL.localPosition = new Vector3(0f, -0.78f, 0.02f);
		characterModel.handR.localPosition = new Vector3(0f, -0.78f, 0.02f);
		array2 = new Transform[2] { characterModel.handL, characterModel.handR };
		foreach (Transform transform2 in array2)
		{
			B(transform2, Vector3.zero, new Vector3(0.14f, 0.07f, 0.14f), color2);
			// m from -1 to 1 spreads three BR entries at x -0.05, 0 and 0.05, each with a first
			// angle argument of -20.
			for (int m = -1; m <= 1; m++)
			{
				BR(transform2, new Vector3((float)m * 0.05f, -0.1f, 0.06f), new Vector3(0.03f, 0.17f, 0.03f), C("1a1418"), -20f);
			}
		}
		characterModel.legL.localPosition = new Vector3(-0.13f, 0f, 0f);
		characterModel.legR.localPosition = new Vector3(0.13f, 0f, 0f);
		// Each leg gets three stacked entries at y -0.16, -0.46 and -0.68, with the lowest widened
		// in z to 0.24.
		Transform[] array3 = new Transform[2] { characterModel.legL, characterModel.legR };
		foreach (Transform transform3 in array3)
		{
			B(transform3, new Vector3(0f, -0.16f, 0.04f), new Vector3(0.13f, 0.32f, 0.14f), color);
			B(transform3, new Vector3(0f, -0.46f, -0.04f), new Vector3(0.1f, 0.3f, 0.1f), color2);
			B(transform3, new Vector3(0f, -0.68f, 0.05f), new Vector3(0.14f, 0.06f, 0.24f), color2);
		}
		return characterModel;
	}

	private static CharacterModel Rotter(Transform root, MonsterDef d)
	{
		// This follows the same pattern as Ghoul, with a different Skeleton argument and a 0.35
		// darkening for color2.
		CharacterModel characterModel = Skeleton(root, 0.88f);
		Color color = d.color;
		Color color2 = Color.Lerp(color, Color.black, 0.35f);
		Color color3 = d.color2;
		Transform torso = characterModel.torso;
		B(characterModel.hips, Vector3.zero, new Vector3(0.48f, 0.2f, 0.36f), color2);
		B(torso, new Vector3(0f, 0.3f, 0.04f), new Vector3(0.62f, 0.56f, 0.5f), color);
		// This lerps only 12% of the way from the base colour toward d.fx, so the tint stays close
		// to color.
		B(torso, new Vector3(0f, 0.16f, 0.22f), new Vector3(0.5f, 0.3f, 0.12f), Color.Lerp(color, d.fx, 0.12f));
		// There are four bands at y 0.12, 0.26, 0.40 and 0.54. Their colour moves from color3
		// toward color2 by 0, 0.12, 0.24 and 0.36, and their last argument alternates 14, -10, 14,
		// -10.
		for (int i = 0; i < 4; i++)
		{
			BR(torso, new Vector3(0f, 0.12f + (float)i * 0.14f, 0.05f), new Vector3(0.66f, 0.06f, 0.54f), Color.Lerp(color3, color2, (float)i * 0.12f), 0f, 0f, (i % 2 == 0) ? 14 : (-10));
		}
		Vector3[] array = new Vector3[4]
		{
			new Vector3(0.18f, 0.4f, 0.27f),
			new Vector3(-0.2f, 0.22f, 0.27f),
			new Vector3(0.24f, 0.12f, 0.2f),
			new Vector3(-0.08f, 0.5f, 0.26f)
		};
		// The four hand-placed offsets in the array are each passed with d.fx and glow: true at
		// the same small size.
		foreach (Vector3 vector in array)
		{
			B(torso, vector, new Vector3(0.09f, 0.09f, 0.04f), d.fx, glow: true);
		}
		// Five entries are stacked 0.08 apart in y, from 0.06 to 0.38, at the front z of 0.3.
		for (int j = 0; j < 5; j++)
		{
			B(torso, new Vector3(-0.02f, 0.06f + (float)j * 0.08f, 0.3f), new Vector3(0.1f, 0.015f, 0.01f), Hole);
		}
		B(torso, new Vector3(0f, 0.6f, 0f), new Vector3(0.56f, 0.12f, 0.36f), color2);
		characterModel.head.localPosition = new Vector3(0.06f, 0.78f, 0.06f);
		Transform head = characterModel.head;
		BR(head, Vector3.zero, new Vector3(0.36f, 0.36f, 0.36f), color, 0f, 0f, 14f);
		BR(head, new Vector3(-0.05f, 0.15f, -0.02f), new Vector3(0.3f, 0.1f, 0.3f), C(""), 0f, 0f, 14f);
		B(head, new Vector3(-0.07f, 0.04f, 0.19f), new Vector3(0.07f, 0.06f, 0.02f), d.fx, glow: true);
		B(head, new Vector3(0.09f, -0.04f, 0.2f), new Vector3(0.06f, 0.06f, 0.06f), C(""));
		B(head, new Vector3(0.09f, -0.04f, 0.235f), new Vector3(0.025f, 0.025f, 0.01f), C(""));
		B(head, new Vector3(0.02f, -0.12f, 0.19f), new Vector3(0.16f, 0.07f, 0.02f), Hole);
		B(head, new Vector3(0f, -0.1f, 0.2f), new Vector3(0.03f, 0.03f, 0.01f), C(""));
		Transform[] array2 = new Transform[2] { characterModel.armL, characterModel.armR };
		for (int k = 0; k < array2.Length; k++)
		{
			Transform transform = array2[k];
			// The side is picked by reference comparison: armL goes to x -0.36 and armR to +0.36,
			// both at height 0.55.
			transform.localPosition = new Vector3((transform == characterModel.armL) ? (-0.36f) : 0.36f, 0.55f, 0f);
			B(transform, new Vector3(0f, -0.2f, 0f), new Vector3(0.17f, 0.42f, 0.17f), color);
			B(transform, new Vector3(0f, -0.24f, 0f), new Vector3(0.19f, 0.08f, 0.19f), color3);
			B(transform, new Vector3(0f, -0.52f, 0f), new Vector3(0.15f, 0.26f, 0.15f), color2);
		}
		Transform handL = characterModel.handL;
		Transform handR = characterModel.handR;
		// A single vector is shared by both hands because each hand's position is local to its own
		// arm.
		Vector3 vector2 = new Vector3(0f, -0.68f, 0f);
		handR.localPosition = vector2;
		handL.localPosition = vector2;
		array2 = new Transform[2] { characterModel.handL, characterModel.handR };
		foreach (Transform transform2 in array2)
		{
			B(transform2, Vector3.zero, new Vector3(0.16f, 0.12f, 0.16f), color2);
		}
		characterModel.legL.localPosition = new Vector3(-0.15f, 0f, 0f);
		characterModel.legR.localPosition = new Vector3(0.15f, 0f, 0f);
		Transform[] array3 = new Transform[2] { characterModel.legL, characterModel.legR };
		foreach (Transform transform3 in array3)
		{
			// The left leg uses the base colour and the right leg uses the darker color2, so the
			// two legs differ.
			B(transform3, new Vector3(0f, -0.24f, 0f), new Vector3(0.18f, 0.46f, 0.18f), (transform3 == characterModel.legL) ? color : color2);
			B(transform3, new Vector3(0f, -0.3f, 0f), new Vector3(0.2f, 0.07f, 0.2f), color3);
			B(transform3, new Vector3(0f, -0.6f, 0f), new Vector3(0.15f, 0.3f, 0.15f), color2);
			B(transform3, new Vector3(0f, -0.84f, 0.05f), new Vector3(0.18f, 0.08f, 0.26f), C("2a2620"));
		}
		((Component)characterModel.root).gameObject.AddComponent<EmberFx>().color = Color.Lerp(d.fx, Color.black, 0.3f);
		// Before returning, an EmberFx is added to the root's GameObject, with its color set to
		// d.fx darkened 30% toward black.
		return characterModel;
	}

	private static CharacterModel Abomination(Transform root, MonsterDef d)
	{
		CharacterModel characterModel = Skeleton(root, 0.86099994f);
		Color color = d.color;
		// color2 lerps 40% toward C(""), color3 darkens 45% toward black, and color5 and color6
		// come straight from C("").
		Color color2 = Color.Lerp(color, C(""), 0.4f);
		Color color3 = Color.Lerp(color, Color.black, 0.45f);
		Color color4 = d.color2;
		Color color5 = C("");
		Color color6 = C("");
		Transform torso = characterModel.torso;
		AbomBox(characterModel.hips, 0f, 0f, 0f, 0.8f, 0.3f, 0.6f, color3, glow: false);
		AbomBox(torso, 0f, 0.42f, 0.02f, 1.2f, 0.9f, 0.86f, color, glow: false);
		AbomBox(torso, -0.32f, 0.5f, 0.1f, 0.5f, 0.6f, 0.8f, color2, glow: false);
		AbomBox(torso, 0f, 0.95f, -0.06f, 1f, 0.3f, 0.66f, color, glow: false);
		// Seven entries at x -0.07 step 0.12 in y, from 0.12 to 0.84. The next line passes a tall
		// 0.84 piece at y 0.48, which spans the same range.
		for (int i = 0; i < 7; i++)
		{
			AbomBox(torso, -0.07f, 0.12f + (float)i * 0.12f, 0.44f, 0.16f, 0.02f, 0.02f, Hole, glow: false);
		}
		AbomBox(torso, -0.07f, 0.48f, 0.435f, 0.02f, 0.84f, 0.02f, Hole, glow: false);
		for (int j = 0; j < 5; j++)
		{
			AbomBox(torso, -0.6f, 0.2f + (float)j * 0.14f, 0.1f, 0.02f, 0.02f, 0.16f, Hole, glow: false);
		}
		AbomBox(torso, 0.28f, 0.52f, 0.43f, 0.34f, 0.3f, 0.02f, Hole, glow: false);
		// Three Bone entries at y 0.42, 0.52 and 0.62 share x 0.28 with the Hole entry above and
		// sit slightly in front at z 0.445.
		for (int k = 0; k < 3; k++)
		{
			AbomBox(torso, 0.28f, 0.42f + (float)k * 0.1f, 0.445f, 0.32f, 0.03f, 0.02f, Bone, glow: false);
		}
		AbomBox(torso, 0.28f, 0.52f, 0.432f, 0.22f, 0.18f, 0.01f, d.fx, glow: true);
		AbomBox(torso, 0f, 0f, 0.45f, 0.86f, 0.62f, 0.04f, color4, glow: false);
		AbomBox(torso, 0.2f, -0.05f, 0.475f, 0.24f, 0.2f, 0.01f, color5, glow: false);
		AbomBox(torso, -0.18f, 0.15f, 0.475f, 0.12f, 0.1f, 0.01f, color5, glow: false);
		AbomBox(torso, 0f, 0.62f, 0.45f, 0.06f, 0.3f, 0.03f, C(""), glow: false);
		// Head, arm, hand, leg and ExtraArm vectors are multiplied by 0.82. For example, (0, 1.2,
		// 0.18) becomes (0, 0.984, 0.1476); the AbomBox arguments are not scaled.
		characterModel.head.localPosition = new Vector3(0f, 1.2f, 0.18f) * 0.82f;
		Transform head = characterModel.head;
		AbomBox(head, 0f, 0f, 0f, 0.38f, 0.36f, 0.36f, color2, glow: false);
		AbomBox(head, 0f, 0.12f, -0.02f, 0.4f, 0.14f, 0.38f, C(""), glow: false);
		AbomBox(head, -0.09f, 0f, 0.185f, 0.09f, 0.08f, 0.02f, d.fx, glow: true);
		AbomBox(head, 0.1f, -0.01f, 0.185f, 0.05f, 0.05f, 0.02f, C(""), glow: true);
		AbomBox(head, 0f, -0.11f, 0.185f, 0.2f, 0.04f, 0.02f, Hole, glow: false);
		for (int l = -2; l <= 2; l++)
		{
			AbomBox(head, (float)l * 0.04f, -0.11f, 0.195f, 0.01f, 0.08f, 0.01f, C(""), glow: false);
		}
		characterModel.armL.localPosition = new Vector3(-0.72f, 0.92f, 0f) * 0.82f;
		characterModel.armR.localPosition = new Vector3(0.72f, 0.92f, 0f) * 0.82f;
		Transform[] array = new Transform[2] { characterModel.armL, characterModel.armR };
		foreach (Transform transform in array)
		{
			// Reference comparison gives the left arm the base colour and the right arm the
			// lighter color2.
			AbomBox(transform, 0f, -0.26f, 0f, 0.34f, 0.56f, 0.34f, (transform == characterModel.armL) ? color : color2, glow: false);
			AbomBox(transform, 0f, -0.3f, 0.175f, 0.02f, 0.4f, 0.02f, Hole, glow: false);
			AbomBox(transform, 0f, -0.72f, 0f, 0.3f, 0.44f, 0.3f, color, glow: false);
		}
		// The chained assignment gives both hands (0, -0.8036, 0), which is -0.98 scaled by 0.82.
		characterModel.handL.localPosition = (characterModel.handR.localPosition = new Vector3(0f, -0.98f, 0f) * 0.82f);
		AbomBox(characterModel.handR, 0f, 0f, 0f, 0.3f, 0.22f, 0.3f, color3, glow: false);
		AbomBox(characterModel.handL, 0f, 0f, 0f, 0.26f, 0.2f, 0.26f, color3, glow: false);
		// The four entries step down from y -0.14 to -0.44. Even m uses x 0.06 and z 0.03 and odd
		// m swaps them, so the sizes alternate between the two axes.
		for (int m = 0; m < 4; m++)
		{
			AbomBox(characterModel.handL, 0f, -0.14f - (float)m * 0.1f, 0.05f, (m % 2 == 0) ? 0.06f : 0.03f, 0.09f, (m % 2 == 0) ? 0.03f : 0.06f, color6, glow: false);
		}
		AbomBox(characterModel.handL, 0f, -0.56f, 0.05f, 0.05f, 0.18f, 0.05f, C(""), glow: false);
		AbomBox(characterModel.handL, 0f, -0.66f, 0.13f, 0.05f, 0.05f, 0.2f, C(""), glow: false);
		AbomBox(characterModel.handL, 0f, -0.6f, 0.22f, 0.04f, 0.12f, 0.04f, C("d8dde8"), glow: false);
		// The weapon socket's entries are attached here after the hand entries, all with AbomBox's
		// unscaled arguments.
		Transform weaponSocket = characterModel.weaponSocket;
		AbomBox(weaponSocket, 0f, 0f, 0.12f, 0.08f, 0.08f, 0.32f, C(""), glow: false);
		AbomBox(weaponSocket, 0f, 0.2f, 0.62f, 0.06f, 0.56f, 0.76f, C(""), glow: false);
		AbomBox(weaponSocket, 0f, 0.47f, 0.62f, 0.065f, 0.05f, 0.76f, C("d8dde8"), glow: false);
		AbomBox(weaponSocket, 0f, 0.18f, 0.86f, 0.07f, 0.12f, 0.12f, Hole, glow: false);
		AbomBox(weaponSocket, 0f, 0f, 0.55f, 0.07f, 0.16f, 0.4f, color5, glow: false);
		// P parents the "ExtraArm" transform to the torso at a scaled offset. The two BR calls
		// then attach to it with matching -40 and -30 angle arguments, and a Spinner with speed
		// (0, 0, 25) is added to its GameObject.
		Transform transform2 = P(torso, new Vector3(0.38f, 0.82f, -0.42f) * 0.82f, "ExtraArm");
		BR(transform2, new Vector3(0f, 0.1f, -0.1f) * 0.82f, new Vector3(0.14f, 0.36f, 0.14f) * 0.82f, color2, -40f, 0f, -30f);
		BR(transform2, new Vector3(0.12f, 0.32f, -0.22f) * 0.82f, new Vector3(0.12f, 0.12f, 0.12f) * 0.82f, color3, -40f, 0f, -30f);
		((Component)transform2).gameObject.AddComponent<Spinner>().speed = new Vector3(0f, 0f, 25f);
		characterModel.legL.localPosition = new Vector3(-0.28f, 0f, 0f) * 0.82f;
		characterModel.legR.localPosition = new Vector3(0.28f, 0f, 0f) * 0.82f;
		Transform[] array2 = new Transform[2] { characterModel.legL, characterModel.legR };
		// Each leg gets four entries descending to y -1.02, and the last one uses the fixed
		// C("2a2620") colour.
		foreach (Transform transform3 in array2)
		{
			AbomBox(transform3, 0f, -0.3f, 0f, 0.36f, 0.6f, 0.38f, color, glow: false);
			AbomBox(transform3, 0f, -0.38f, 0.195f, 0.2f, 0.02f, 0.02f, Hole, glow: false);
			AbomBox(transform3, 0f, -0.8f, 0.04f, 0.32f, 0.4f, 0.34f, color3, glow: false);
			AbomBox(transform3, 0f, -1.02f, 0.1f, 0.38f, 0.1f, 0.5f, C("2a2620"), glow: false);
		}
		((Component)characterModel.root).gameObject.AddComponent<EmberFx>().color = Color.Lerp(d.fx, Color.black, 0.35f);
		// Before returning, an EmberFx is added to the root with d.fx darkened 35% toward black,
		// slightly darker than Rotter's 30%.
		return characterModel;
	}

	private static CharacterModel Wraith(Transform root, MonsterDef d)
	{
		CharacterModel characterModel = Skeleton(root, 1.15f);
		// floatBob is set on the returned model right after Skeleton, and nothing else in this
		// method reads it.
		characterModel.floatBob = 0.3f;
		Color color = d.color;
		Color color2 = Color.Lerp(color, d.fx, 0.18f);
		Color fx = d.fx;
		Color color3 = C("");
		Transform torso = characterModel.torso;
		B(torso, new Vector3(0f, 0.28f, 0f), new Vector3(0.5f, 0.6f, 0.38f), color);
		B(torso, new Vector3(0f, 0.36f, 0.19f), new Vector3(0.12f, 0.46f, 0.02f), color2);
		for (int i = 0; i < 4; i++)
		{
			// The widths shrink by 0.04 per step, giving 0.3, 0.26, 0.22 and 0.18 at y 0.2 to 0.5,
			// and all of them pass glow: true.
			B(torso, new Vector3(0f, 0.2f + (float)i * 0.1f, 0.2f), new Vector3(0.3f - (float)i * 0.04f, 0.03f, 0.02f), fx, glow: true);
		}
		// Seven entries are spaced at j/7 of a full turn on an ellipse of x radius 0.2 and z
		// radius 0.15. Their length num cycles 0.55, 0.77, 0.99 through j%3. For j = 0, pos is
		// (0.2, -0.275, 0) and the glowing tip lands at y -0.6, which equals -num - 0.05.
		for (int j = 0; j < 7; j++)
		{
			float f = (float)j / 7f * (float)Math.PI * 2f;
			float num = 0.55f + (float)(j % 3) * 0.22f;
			Vector3 pos = new Vector3(Mathf.Cos(f) * 0.2f, (0f - num) * 0.5f, Mathf.Sin(f) * 0.15f);
			// Even j uses the base colour and odd j uses color2, so neighbouring entries
			// alternate.
			B(characterModel.hips, pos, new Vector3(0.14f, num, 0.06f), (j % 2 == 0) ? color : color2);
			B(characterModel.hips, pos + new Vector3(0f, (0f - num) * 0.5f - 0.05f, 0f), new Vector3(0.08f, 0.1f, 0.04f), Color.Lerp(color2, fx, 0.4f), glow: true);
		}
		// Six BR entries march diagonally from (-0.22, 0.14) to (0.23, 0.39) in x and y, all with
		// a last argument of 30.
		for (int k = 0; k < 6; k++)
		{
			BR(torso, new Vector3(-0.22f + (float)k * 0.09f, 0.14f + (float)k * 0.05f, 0.21f), new Vector3(0.07f, 0.04f, 0.03f), color3, 0f, 0f, 30f);
		}
		B(torso, new Vector3(0.26f, 0f, 0.1f), new Vector3(0.04f, 0.3f, 0.04f), color3);
		characterModel.head.localPosition = new Vector3(0f, 0.72f, 0.04f);
		Transform head = characterModel.head;
		B(head, new Vector3(0f, 0.04f, -0.04f), new Vector3(0.46f, 0.46f, 0.46f), color);
		B(head, new Vector3(0f, 0.28f, -0.14f), new Vector3(0.24f, 0.18f, 0.24f), color);
		B(head, new Vector3(0f, 0.36f, -0.24f), new Vector3(0.12f, 0.12f, 0.12f), color2);
		B(head, new Vector3(0f, 0f, 0.2f), new Vector3(0.32f, 0.34f, 0.02f), Hole);
		float[] array = new float[2] { -1f, 1f };
		// The mirrored pair sits at x ±0.08, at z 0.215, just in front of the Hole entry at z 0.2.
		foreach (float num2 in array)
		{
			B(head, new Vector3(num2 * 0.08f, 0.06f, 0.215f), new Vector3(0.06f, 0.1f, 0.01f), fx, glow: true);
		}
		B(head, new Vector3(0f, -0.09f, 0.215f), new Vector3(0.08f, 0.12f, 0.01f), Color.Lerp(fx, Color.white, 0.3f), glow: true);
		characterModel.armL.localPosition = new Vector3(-0.3f, 0.52f, 0f);
		characterModel.armR.localPosition = new Vector3(0.3f, 0.52f, 0f);
		Transform[] array2 = new Transform[2] { characterModel.armL, characterModel.armR };
		foreach (Transform transform in array2)
		{
			B(transform, new Vector3(0f, -0.16f, 0f), new Vector3(0.16f, 0.34f, 0.16f), color);
			B(transform, new Vector3(0f, -0.36f, 0f), new Vector3(0.2f, 0.1f, 0.2f), color2);
			B(transform, new Vector3(0f, -0.5f, 0f), new Vector3(0.06f, 0.24f, 0.06f), Color.Lerp(fx, Color.white, 0.2f), glow: true);
		}
		Transform handL = characterModel.handL;
		Transform handR = characterModel.handR;
		Vector3 vector = new Vector3(0f, -0.64f, 0f);
		handR.localPosition = vector;
		handL.localPosition = vector;
		array2 = new Transform[2] { characterModel.handL, characterModel.handR };
		foreach (Transform transform2 in array2)
		{
			for (int m = -1; m <= 1; m++)
			{
				// m from -1 to 1 gives x offsets of -0.04, 0 and 0.04. The last angle argument is
				// -8, 0 and 8, so the three entries fan out.
				BR(transform2, new Vector3((float)m * 0.04f, -0.1f, 0.04f), new Vector3(0.025f, 0.22f, 0.025f), fx, -15f, 0f, (float)m * 8f, glow: true);
			}
		}
		// Leg localPositions are left as Skeleton set them, and each leg gets only one small 0.06
		// cube.
		array2 = new Transform[2] { characterModel.legL, characterModel.legR };
		foreach (Transform transform3 in array2)
		{
			B(transform3, new Vector3(0f, -0.3f, 0f), new Vector3(0.06f, 0.06f, 0.06f), color);
		}
		((Component)characterModel.root).gameObject.AddComponent<EmberFx>().color = fx;
		// Before returning, an EmberFx is added to the root using d.fx undarkened, unlike Rotter
		// and Abomination.
		return characterModel;
	}
}
