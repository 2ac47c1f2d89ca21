/*
 * Records which faces touch each other. Every ordered pair of distinct faces is tested through
 * FaceInfo, and for each connected pair a JoinedFacesInfo holding both faces and their shared edge
 * is appended to the main face's JoinedFaces.
 */
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.Models
{
	public class JoinedFacesInfo
	{
		public FaceInfo MainFace { get; set; }
		public FaceInfo JoinedFace { get; set; }
		public Autodesk.Revit.DB.Edge JointEdge { get; set; }
		public JoinedFacesInfo()
		{
		}

		/// <summary>
		/// Makes n·(n−1) checks, which is 6 for 3 faces. Entries are appended, so calling it again
		/// adds them again.
		/// </summary>
		public static void CollectJoinedFaces(List<FaceInfo> faces)
		{
			if (!BelveTra.Utilities.CollectionUtils.IsNullOrEmptyIList(faces))
			{
				for (int i = 0; i < faces.Count; i++)
				{
					for (int c = 0; c < faces.Count; c++)
					{
						if (i != c)
						{
							Autodesk.Revit.DB.Edge jointEdge = null;
							if (FaceInfo.IsConnectedToFace(faces[i], faces[c], ref jointEdge))
							{
								faces[i].JoinedFaces.Add(new JoinedFacesInfo()
								{
									MainFace = faces[i],
									JoinedFace = faces[c],
									JointEdge = jointEdge
								});
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks the pairs the same way, but uses a test that also accepts partial contact.
		/// </summary>
		public static void CollectJoinedFacesByFullSideOrPartial(List<FaceInfo> faces)
		{
			if (!BelveTra.Utilities.CollectionUtils.IsNullOrEmptyIList(faces))
			{
				for (int i = 0; i < faces.Count; i++)
				{
					for (int c = 0; c < faces.Count; c++)
					{
						if (i != c)
						{
							Autodesk.Revit.DB.Edge jointEdge = null;
							if (FaceInfo.IsConnectedToFaceFullyOrPartially(faces[i], faces[c], ref jointEdge))
							{
								faces[i].JoinedFaces.Add(new JoinedFacesInfo()
								{
									MainFace = faces[i],
									JoinedFace = faces[c],
									JointEdge = jointEdge
								});
							}
						}
					}
				}
			}
		}

	}
}
