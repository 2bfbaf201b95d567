namespace CommonCode
{
    /// <summary>
    /// 工厂产品接口: Factory registers every implementer that has a static create(object[]) and
    /// builds it by its short type name.
    /// </summary>
    public interface IProduct
    {
    }
}
