/*
 * Tag names as properties returning fixed string literals, used as GameObject tags and as
 * TechnicItem.techDescrs keys.
 */
using UnityEngine;

public static class Tags
{
    public static string gaech => "gaech";
    public static string interact => "interact";
    public static string vertka => "vertka";
    public static string mebel => "mebel";
    public static string toilet => "toilet";
    public static string handput => "handput";
}
