"""Stand-in for the news portal: serves the news list on 127.0.0.1:8765 in the shape that src/T_GetData.cs
reads, ten articles a page, with a paging bar of links labelled 1, 2, ... that load ?page=N. /news_list lists
47 articles; /COUNT/news_list lists COUNT. Article n's headline is "기사 n: R&D news n"."""
import html
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PAGE = '''<!DOCTYPE html>
<html>
<head><meta charset="utf-8"><title>뉴스룸 - News list</title></head>
<body>
<p>전체 기사 <span id="totalCount">{count}</span>건</p>
<div id="newsroomList">
{articles}
</div>
<div id="paging">{paging}</div>
</body>
</html>
'''
ARTICLE = ('<div class="d-flex border-top py-3"><div class="w-75"><div class="d-flex align-items-start flex-column ml-5">'
           '<div><h4 class="card-title news-link mb-3 word-space-kll"><a class="word-space-kll" href="/news/{0}">{1}</a>'
           '</h4></div></div></div></div>')


class Portal(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        parts = url.path.strip('/').split('/')
        if parts[-1] != 'news_list' or len(parts) > 2 or not parts[0].isdigit() and len(parts) == 2:
            return self.send_error(404)
        count = int(parts[0]) if len(parts) == 2 else 47
        page = int(parse_qs(url.query).get('page', ['1'])[0])
        first = (page - 1) * 10 + 1
        articles = '\n'.join(ARTICLE.format(n, html.escape('기사 %d: R&D news %d' % (n, n)))
                             for n in range(first, min(first + 10, count + 1)))
        paging = ''.join('<a href="?page=%d">%d</a>' % (n, n) for n in range(1, (count + 9) // 10 + 1))
        body = PAGE.format(count=count, articles=articles, paging=paging).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/html; charset=utf-8')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


ThreadingHTTPServer(('127.0.0.1', 8765), Portal).serve_forever()
