// Namespaces that the controllers import and that hold nothing yet.
namespace AlviZo.Data { }
