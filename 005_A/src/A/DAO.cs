/*
 * Declares DAO, a handler taking an XAO log type and a message string.
 */
namespace A {
public delegate void DAO(XAO logType, string message);
}
