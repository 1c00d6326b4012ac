/*
 * Holds a mutable id, version and name, with name starting empty rather than null.
 */
using UnityEngine;

public class CourseCell {
	public int id;
	public int version;
	public string name = string.Empty;
	
	public CourseCell() {}
}
