/*
 * Holds the face and edge numbers picked in a mesh selection as two independent integer sets.
 * Adding twice keeps one entry, and removing an absent number does nothing.
 */
using System;
using System.Collections.Generic;

namespace Dramelia
{
    public class SelectMeshInfo
    {
	    public HashSet<int> faceNumbers;
	    public HashSet<int> edgeNumbers;

	    public SelectMeshInfo()
	    {
		    faceNumbers = new HashSet<int>();
		    edgeNumbers = new HashSet<int>();
	    }

	    public void addFaceNo(int n) 
	    {
		    faceNumbers.Add(n);
	    }

	    public void addEdgeNo(int n) 
	    {
		    edgeNumbers.Add(n);
	    }

	    public bool containsFaceNo(int n) 
	    {
		    return faceNumbers.Contains(n);
	    }

	    public bool containsEdgeNo(int n) 
	    {
		    return edgeNumbers.Contains(n);
	    }

	    /// <summary>
	    /// Toggles membership, so clicking the same face twice deselects it. The edge version below
	    /// works the same way.
	    /// </summary>
	    public void xorFaceNo(int n) 
	    {
		    if (faceNumbers.Contains(n)) 
		    {
			    faceNumbers.Remove(n);
		    } 
		    else 
		    {
			    faceNumbers.Add(n);
		    }
	    }

	    public void xorEdgeNo(int n) 
	    {
		    if (edgeNumbers.Contains(n)) 
		    {
			    edgeNumbers.Remove(n);
		    } 
		    else 
		    {
			    edgeNumbers.Add(n);
		    }
	    }

	    public void removeFaceNo(int n) 
	    {
		    faceNumbers.Remove(n);
	    }

	    public void removeEdgeNo(int n) 
	    {
		    edgeNumbers.Remove(n);
	    }
    }
}
