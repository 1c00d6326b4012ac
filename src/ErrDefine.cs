/*
 * Integer result codes: `NONE` defaults to 0, 1 is a normal result, and 1000–1004 name specific
 * failures.
 */
using LitJson;
using UnityEngine;

public class ErrDefine
{
    public static int NONE;

    public static int RESULT_NORMAL = 1;

    public static int HAVE_SAME_CLASSID = 1000;

    public static int CLASSS_NOT_FOUND = 1001;

    public static int TEACHER_ERROR = 1002;

    public static int CHILD_NOT_FOUND = 1003;

    public static int TEACHER_UID_NOT_POWER = 1004;
}
