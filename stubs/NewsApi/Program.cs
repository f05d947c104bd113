// Stand-in for the news site's API: start with --urls http://127.0.0.1:PORT [--data FILE].
Lornezo.NewsApi.NewsServer.Build(args).Run();
