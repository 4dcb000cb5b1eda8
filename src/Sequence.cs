/// <summary>
/// The request counter the server checks: each request carries the number after the seq of the
/// server's last reply.
/// </summary>
public static class Sequence {

	public static int next(int seq) {
		return seq + 1;
	}
}
